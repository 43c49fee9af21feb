/*
 * Network helpers for the setup. Downloader fetches strings and files with WebClient.
 * WebToolsTrackingHelper gets campaign parameters from a web service through WebRequestSender and
 * parses its line-based reply. PdfArchitectDownloadConstants builds download URLs from an
 * appSetting. The web tools call and the URL builders read their base addresses through
 * EditionProperties.Setting.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace taldario.PDFCreator.Setup.Shared.Helper
{
    public interface IDownloader
    {
        Task<string> DownloadStringAsync(string url);
        Task DownloadFileAsync(string url, string targetFile, CancellationToken token, Action<int> progress);
    }

    public class Downloader : IDownloader
    {
        public async Task<string> DownloadStringAsync(string url)
        {
            // UTF-8 is set so the response text is decoded that way. Errors reach the awaiting
            // caller as exceptions.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return await client.DownloadStringTaskAsync(new Uri(url));
            }
        }

        /// <summary>Reports the progress in percent; a cancelled token ends it with OperationCanceledException.</summary>
        public async Task DownloadFileAsync(string url, string targetFile, CancellationToken token, Action<int> progress)
        {
            // A token that is already cancelled throws before any request starts.
            token.ThrowIfCancellationRequested();
            using (var client = new WebClient())
            using (token.Register(client.CancelAsync))
            {
                if (progress != null)
                    client.DownloadProgressChanged += (sender, e) => progress(e.ProgressPercentage);

                try
                {
                    await client.DownloadFileTaskAsync(new Uri(url), targetFile);
                }
                catch (WebException) when (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException(token);
                }
            }
        }
    }

    public class WebToolsParameters
    {
        public WebToolsParameters(IReadOnlyDictionary<string, string> parameters)
        {
            Parameters = parameters;
        }

        public IReadOnlyDictionary<string, string> Parameters { get; }
    }

    public interface IWebToolsTrackingHelper
    {
        Task<WebToolsParameters> FetchParameters(string campaign, string trackingId);
    }

    /// <summary>
    /// Asks the web tools service (appSetting WebToolsUrl) for the download parameters of this
    /// campaign; it answers with "key=value" lines. Errors give an empty set.
    /// </summary>
    public class WebToolsTrackingHelper : IWebToolsTrackingHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly WebRequestSender _sender = new WebRequestSender();

        public async Task<WebToolsParameters> FetchParameters(string campaign, string trackingId)
        {
            var parameters = new Dictionary<string, string>();
            var baseUrl = EditionProperties.Setting("WebToolsUrl");
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                Logger.Warn("No WebToolsUrl configured");
                return new WebToolsParameters(parameters);
            }

            var url = baseUrl + (baseUrl.Contains("?") ? "&" : "?") + "campaign=" + Uri.EscapeDataString(campaign ?? "") +
                      "&trackingId=" + Uri.EscapeDataString(trackingId ?? "");
            // The blocking GET runs on a pool thread. A failed request returns null, which is
            // treated as an empty body.
            var body = await Task.Run(() => _sender.Get(url));

            foreach (var line in (body ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = line.IndexOf('=');
                // Lines without "=", or starting with it, are ignored, and a repeated key keeps
                // its last value. Only the first "=" splits, so "url=a?b=c" gives url mapped to
                // "a?b=c".
                if (separator > 0)
                    parameters[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }

            Logger.Info("Web tools parameters: " + parameters.Count);
            return new WebToolsParameters(parameters);
        }
    }

    /// <summary>Download locations of PDF Architect 9 below the appSetting PdfArchitectDownloadUrl.</summary>
    public static class PdfArchitectDownloadConstants
    {
        public static string GetPdfArchitect9B2CBaseUrl(string downloadId) => BuildUrl("b2c", downloadId);

        public static string GetPdfArchitect9B2BBaseUrl(string downloadId) => BuildUrl("b2b", downloadId);

        private static string BuildUrl(string channel, string downloadId)
        {
            // A trailing slash on the setting is removed, so a base with or without one gives base
            // + "/9/b2c/abc" for the id "abc". The id is percent-encoded, and a missing setting
            // leaves a path that starts with "/9/".
            return EditionProperties.Setting("PdfArchitectDownloadUrl").TrimEnd('/') + "/9/" + channel + "/" + Uri.EscapeDataString(downloadId);
        }
    }
}
