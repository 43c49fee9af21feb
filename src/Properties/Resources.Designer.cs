using System.Globalization;
using System.Resources;

namespace taldario.PDFCreator.Setup.GUI.Properties
{
    /// <summary>
    /// Typed access to Resources.resx (written by hand in the form the resx designer generates).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("taldario.PDFCreator.Setup.GUI.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        /// <summary>Blank placeholder cursor (.cur file) for the licence-key box.</summary>
        internal static byte[] WhiteBeam => (byte[])ResourceManager.GetObject("WhiteBeam", Culture);
    }
}
