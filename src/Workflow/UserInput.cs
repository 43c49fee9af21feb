using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI.Workflow
{
    /// <summary>
    /// Everything the user chose (defaults, command line or wizard) for one setup run.
    /// </summary>
    public class UserInput
    {
        public string LicenseKey { get; set; }
        /// <summary>
        /// The property has no setter, so one ProxySettings instance lasts for the whole run.
        /// Callers change its members in place instead of replacing it.
        /// </summary>
        public ProxySettings ProxySettings { get; } = new ProxySettings();
        public string LanguageIso2LetterCode { get; set; }
        public string InstallDirectory { get; set; }
        public bool DesktopShortcutIsSelected { get; set; }
        public string ServiceUsername { get; set; }
        public string ServicePassword { get; set; }
        public bool DisableContextMenu { get; set; }
        public bool DisableStartMenu { get; set; }
        public SetupMode SetupMode { get; set; }
        public bool PdfArchitectIsSelected { get; set; }
        public bool HotFolderIsSelected { get; set; }
        public bool Images2PdfIsSelected { get; set; }
        public bool UsesOfflineActivation { get; set; }
        public bool OfflineActivationIsEnabled { get; set; }
        public bool UserOpenedAdvancedSettings { get; set; }
        public bool PdfArchitectSecondChanceSelection { get; }
    }
}
