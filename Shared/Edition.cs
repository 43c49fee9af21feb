/*
 * Describes each setup edition as a fixed set of values. EditionProperties takes an Edition, and
 * its constructor fills in the URLs read from appSettings, the licence product, the install
 * identifiers, the offer choice and the feature flags; after that the object is read-only.
 * FromSettings picks the edition from the appSetting "Edition".
 * PDFCreatorEdition.GetFullEditionName builds the package name from the same GetEditionName.
 * Setting is also used by the helpers of other files to read their appSettings.
 */
using System;
using System.Configuration;

namespace taldario.PDFCreator.Setup.Shared
{
    /// <summary>
    /// Each member has its own case in the EditionProperties constructor. A value without a case
    /// would pass through that switch and keep only the property defaults.
    /// </summary>
    public enum Edition
    {
        Free,
        Professional,
        TerminalServer,
        Server,
        Custom
    }

    /// <summary>
    /// Chosen per edition in the constructor: Free gets OfferB2C, TerminalServer gets OfferB2B,
    /// Professional gets PdfCreatorPro, and Server and Custom get NoOffers.
    /// </summary>
    public enum PdfArchitectOfferOptions
    {
        NoOffers,
        OfferB2C,
        OfferB2B,
        PdfCreatorPro
    }

    public interface IEditionProperties
    {
        Edition PDFCreatorEdition { get; }
        string EditionName { get; }
        string ProductName { get; }
        string ApplicationFilename { get; }
        string InstallFolderName { get; }
        string UpdateInfoUrl { get; }
        string UpdateInfoUrlSectionname { get; }
        string ChangeLogUrl { get; }
        string GetLicenseUrl { get; }
        string LicenseProduct { get; }
        string Campaign { get; }
        bool WriteCampaignKeysToRegistry { get; }
        string InstallCheckProductID { get; }
        Guid MsiUpgradeCodeGuid { get; }
        string InnoSetupInstallGuid { get; }
        string PrioritySupportKey { get; }
        bool InstallPrinter { get; }
        bool IsServerEdition { get; }
        PdfArchitectOfferOptions OfferPdfArchitect { get; }
        bool OfferHotFolder { get; }
        bool OfferImages2Pdf { get; }
        bool WindowsExplorerIntegration { get; }
        bool ShowProxyConfig { get; }
        string CustomText { get; }
        DateTime TrialExpireDate { get; }
    }

    /// <summary>
    /// The values that differ between the editions, all set in the constructor. URLs come from the
    /// appSettings of App.config.
    /// </summary>
    public class EditionProperties : IEditionProperties
    {
        public EditionProperties(Edition edition)
        {
            PDFCreatorEdition = edition;
            EditionName = GetEditionName(edition);
            // Free uses "PDFCreator". Other editions append the enum name, not the spaced
            // EditionName, so TerminalServer gives "PDFCreator-TerminalServer".
            UpdateInfoUrlSectionname = edition == Edition.Free ? "PDFCreator" : "PDFCreator-" + edition;
            // A missing URL setting becomes an empty string, not null, because Setting maps an
            // absent AppSettings entry to "".
            UpdateInfoUrl = Setting("UpdateInfoUrl");
            ChangeLogUrl = Setting("ChangeLogUrl");
            GetLicenseUrl = Setting("LicenseUrl");

            // Properties that a case does not set keep their declared defaults. Free and Custom
            // keep LicenseProduct null. PrioritySupportKey and Campaign stay "" where unset, and
            // WriteCampaignKeysToRegistry is true only for Free.
            switch (edition)
            {
                case Edition.Free:
                    Campaign = "pdfcreator_setup";
                    WriteCampaignKeysToRegistry = true;
                    InstallCheckProductID = "1001";
                    InnoSetupInstallGuid = "{5B1E7C3A-2F4D-4A8B-9C6E-1D3F5A7B9C01}";
                    OfferPdfArchitect = PdfArchitectOfferOptions.OfferB2C;
                    SetFeatures(true);
                    break;
                case Edition.Professional:
                    LicenseProduct = "PDFCreatorProfessional";
                    InstallCheckProductID = "1002";
                    InnoSetupInstallGuid = "{5B1E7C3A-2F4D-4A8B-9C6E-1D3F5A7B9C02}";
                    PrioritySupportKey = "pro";
                    OfferPdfArchitect = PdfArchitectOfferOptions.PdfCreatorPro;
                    // LicenseProduct is assigned before SetFeatures runs, since SetFeatures
                    // derives ShowProxyConfig from it.
                    SetFeatures(true);
                    break;
                case Edition.TerminalServer:
                    LicenseProduct = "PDFCreatorTerminalServer";
                    InstallCheckProductID = "1003";
                    InnoSetupInstallGuid = "{5B1E7C3A-2F4D-4A8B-9C6E-1D3F5A7B9C03}";
                    PrioritySupportKey = "ts";
                    OfferPdfArchitect = PdfArchitectOfferOptions.OfferB2B;
                    SetFeatures(true);
                    break;
                case Edition.Server:
                    LicenseProduct = "PDFCreatorServer";
                    InstallCheckProductID = "1004";
                    InnoSetupInstallGuid = "{5B1E7C3A-2F4D-4A8B-9C6E-1D3F5A7B9C04}";
                    PrioritySupportKey = "server";
                    // Server is the only edition that sets IsServerEdition, and the only one that
                    // passes false for Windows Explorer integration.
                    IsServerEdition = true;
                    OfferPdfArchitect = PdfArchitectOfferOptions.NoOffers;
                    SetFeatures(false);
                    break;
                case Edition.Custom:
                    InstallCheckProductID = "1005";
                    InnoSetupInstallGuid = "{5B1E7C3A-2F4D-4A8B-9C6E-1D3F5A7B9C05}";
                    OfferPdfArchitect = PdfArchitectOfferOptions.NoOffers;
                    CustomText = "for Example Corp";
                    // Fixed date in the past: the trial check of this edition stays in force.
                    TrialExpireDate = new DateTime(2020, 1, 1);
                    SetFeatures(true);
                    break;
            }
        }

        /// <summary>The edition named by the appSetting "Edition" (case-insensitive); Free when absent or unknown.</summary>
        public static EditionProperties FromSettings()
        {
            return new EditionProperties(Enum.TryParse(Setting("Edition"), true, out Edition edition) ? edition : Edition.Free);
        }

        internal static string Setting(string key)
        {
            // An absent key yields "", so callers can concatenate the result or test it with
            // IsNullOrWhiteSpace without a null check.
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        /// <summary>
        /// Free, and any value outside the four named cases, falls to the default and gives an
        /// empty name.
        /// </summary>
        internal static string GetEditionName(Edition edition)
        {
            switch (edition)
            {
                case Edition.Professional: return "Professional";
                case Edition.TerminalServer: return "Terminal Server";
                case Edition.Server: return "Server";
                case Edition.Custom: return "Custom";
                default: return "";
            }
        }

        /// <summary>
        /// Every constructor case calls this, so the hot folder and images-to-PDF offers are on for
        /// all editions. ShowProxyConfig ends up true only for Professional, TerminalServer and
        /// Server, the editions with a LicenseProduct.
        /// </summary>
        private void SetFeatures(bool explorerIntegration)
        {
            OfferHotFolder = true;
            OfferImages2Pdf = true;
            ShowProxyConfig = LicenseProduct != null;
            WindowsExplorerIntegration = explorerIntegration;
        }

        public Edition PDFCreatorEdition { get; }
        public string EditionName { get; }
        public string ProductName => "PDFCreator";
        public string ApplicationFilename => "PDFCreator.exe";
        public string InstallFolderName => "PDFCreator";
        public string UpdateInfoUrl { get; }
        public string UpdateInfoUrlSectionname { get; }
        public string ChangeLogUrl { get; }
        public string GetLicenseUrl { get; }
        public string LicenseProduct { get; }
        public string Campaign { get; } = "";
        public bool WriteCampaignKeysToRegistry { get; }
        public string InstallCheckProductID { get; }
        /// <summary>
        /// One MSI upgrade code shared by all editions; only InnoSetupInstallGuid and
        /// InstallCheckProductID differ per edition.
        /// </summary>
        public Guid MsiUpgradeCodeGuid { get; } = new Guid("{7C4D9C2E-5A8B-4E1F-9B3A-2D6E8F0A1C55}");
        public string InnoSetupInstallGuid { get; }
        public string PrioritySupportKey { get; } = "";
        public bool InstallPrinter => true;
        public bool IsServerEdition { get; }
        public PdfArchitectOfferOptions OfferPdfArchitect { get; }
        public bool OfferHotFolder { get; private set; }
        public bool OfferImages2Pdf { get; private set; }
        public bool WindowsExplorerIntegration { get; private set; }
        public bool ShowProxyConfig { get; private set; }
        public string CustomText { get; } = "";
        /// <summary>
        /// MaxValue means no trial: DateTime.Now can never exceed it in
        /// TrialExpirationHelper.HasTrialExpired, so only Custom, which sets a date, can expire.
        /// </summary>
        public DateTime TrialExpireDate { get; } = DateTime.MaxValue;
    }

    public static class PDFCreatorEdition
    {
        /// <summary>The product name of the edition's package: "PDFCreator" for Free, else "PDFCreator " + edition name.</summary>
        public static string GetFullEditionName(Edition edition)
        {
            // For example, TerminalServer gives "PDFCreator Terminal Server", using the spaced
            // display name.
            return edition == Edition.Free ? "PDFCreator" : "PDFCreator " + EditionProperties.GetEditionName(edition);
        }
    }
}
