using System;
using System.Collections.Generic;
using System.Linq;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    /// <summary>
    /// Download address of the PDF Architect installer: the base URL plus the tracking values as
    /// query parameters.
    /// </summary>
    public class PdfArchitectDownloadProperties
    {
        private readonly string _baseUrl;

        public PdfArchitectDownloadProperties(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public string Uid { get; set; }
        public string Wid { get; set; }
        public string Partner { get; set; }

        /// <summary>
        /// Values from the web tools override the fixed uid/wid/partner of the same name; empty
        /// values are left out.
        /// </summary>
        public string BuildUrl(IReadOnlyDictionary<string, string> webtoolsParameters)
        {
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["uid"] = Uid,
                ["wid"] = Wid,
                ["partner"] = Partner
            };

            if (webtoolsParameters != null)
                foreach (var parameter in webtoolsParameters)
                    query[parameter.Key] = parameter.Value;

            var queryString = string.Join("&", query
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));

            if (queryString.Length == 0)
                return _baseUrl;

            return _baseUrl + (_baseUrl.Contains("?") ? "&" : "?") + queryString;
        }
    }
}
