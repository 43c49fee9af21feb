/*
 * Translation classes for the wizard's views, each holding English default texts in
 * auto-properties with private setters. Texts with placeholders are private and reachable only
 * through Format or Get methods, which fill {0} and {1} with string.Format, so callers never
 * receive an unformatted template. The empty and derived classes give a view model its own
 * translation type while reusing their base class texts.
 */
using taldario.PDFCreator.Setup.Shared.Translations;
using Translatable;

namespace taldario.PDFCreator.Setup.GUI.Translations
{
    // The English defaults below are the gettext message ids; the translation factory replaces
    // every string property (private ones too) with the text of the current language.

    public class CheckForRunningAppsTranslations : ITranslatable
    {
        /// <summary>
        /// Public because it has no placeholder to fill.
        /// </summary>
        public string MsiIsRunning { get; private set; } = "Another installation is in progress. The setup continues when it has finished.";
        /// <summary>
        /// Private, so only FormatAppIsRunning reads it. The display name fills {0}: a name X gives
        /// "X is running. Please close it to continue the setup."
        /// </summary>
        private string AppIsRunning { get; set; } = "{0} is running. Please close it to continue the setup.";

        public string FormatAppIsRunning(string displayName) => string.Format(AppIsRunning, displayName);
    }

    public class ErrorViewTranslation : ITranslatable
    {
        public string FailedToUninstallCurrentVersion { get; private set; } = "The installed version could not be uninstalled. Please uninstall it and run the setup again.";
        /// <summary>
        /// The MSI exit code fills {0}; for example, 5 gives "(error code 5)" inside the sentence.
        /// </summary>
        private string ErrorDuringSetup { get; set; } = "An error occurred during the setup (error code {0}). The setup log has the details.";

        public string FormatErrorDuringSetup(int msiExitCode) => string.Format(ErrorDuringSetup, msiExitCode);
    }

    public class FinalViewTranslation : ITranslatable
    {
        /// <summary>
        /// Both templates take the application name as {0}, filled by GetStartApplication and
        /// GetInstalledSuccessfully.
        /// </summary>
        private string StartApplication { get; set; } = "Start {0}";
        private string InstalledSuccessfully { get; set; } = "{0} was installed successfully.";

        public string GetStartApplication(string applicationName) => string.Format(StartApplication, applicationName);
        public string GetInstalledSuccessfully(string applicationName) => string.Format(InstalledSuccessfully, applicationName);
    }

    public class MainWindowTranslation : ITranslatable
    {
        public string CloseAndCancel { get; private set; } = "Do you really want to cancel the setup?";
    }

    /// <summary>
    /// Has no texts, but it is still an ITranslatable with a parameterless constructor, as
    /// TranslatableViewModelBase requires of its type argument.
    /// </summary>
    public class MarkdownViewTranslation : ITranslatable
    {
    }

    /// <summary>
    /// Inherits the activation texts of ActivationTranslation and adds one message for an empty
    /// license server answer.
    /// </summary>
    public class OfflineActivationViewTranslation : ActivationTranslation
    {
        public string LicenseServerAnswerIsEmpty { get; private set; } = "Please enter the answer of the license server.";
    }

    public class ProgressViewTranslation : ITranslatable
    {
        public string PleaseWait { get; private set; } = "Please wait...";
    }

    public class ServiceConfigViewTranslation : ITranslatable
    {
        public string PleaseSelectUser { get; private set; } = "Please select the user account for the service.";
        public string LogonFailedMessage { get; private set; } = "The logon failed: unknown user name or wrong password.";
        public string NoServiceUserErrorMessage { get; private set; } = "The user does not have the right to log on as a service.";
        /// <summary>
        /// Used only through UnknownError, which puts the numeric error code into {0}.
        /// </summary>
        private string UnknownErrorMessage { get; set; } = "The logon failed with error code {0}.";

        public string UnknownError(int errorCode) => string.Format(UnknownErrorMessage, errorCode);
    }

    /// <summary>
    /// The Server and Terminal Server variants add nothing. Each is a separate type that carries
    /// the base texts.
    /// </summary>
    public class ServiceConfigViewTranslationServer : ServiceConfigViewTranslation
    {
    }

    public class ServiceConfigViewTranslationTerminalServer : ServiceConfigViewTranslation
    {
    }

    /// <summary>
    /// Shares ActivationTranslation's texts with the offline activation translation.
    /// </summary>
    public class StartViewTranslation : ActivationTranslation
    {
        public string PleaseEnterLicenseKey { get; private set; } = "Please enter your license key.";
        public string PDFCreatorDescription1 { get; private set; } = "PDFCreator converts every printable document into PDF and many other formats.";
        public string PDFCreatorDescription1Server { get; private set; } = "PDFCreator Server converts the documents of all users of this server into PDF and many other formats.";
        public string Update { get; private set; } = "Update";
        public string Install { get; private set; } = "Install";
        public string InstallDirectory { get; private set; } = "Installation folder";
        public string InstallPdfCreatorInfo { get; private set; } = "PDFCreator itself is not selected. Do you want to continue anyway?";
        public string LicenseActivationFailed { get; private set; } = "The license could not be activated. Please check your license key.";
        public string NoAccessToPath { get; private set; } = "The setup cannot write to the installation folder. Please choose another folder.";
        public string GeneralLicenseKeyHyperLinkText { get; private set; } = "Get a license key";
        public string CheckingLicenseKey { get; private set; } = "Checking the license key...";

        /// <summary>
        /// {0} = the language's name.
        /// </summary>
        public string LanguageNotInSetup { get; private set; } = "{0} is only available in the application, not in this setup.";

        /// <summary>
        /// The templates below are read only through the Format methods that follow.
        /// InstallInfoWithPdfArchitect takes the product name as {0} and the PDF Architect name as
        /// {1}.
        /// </summary>
        private string InstallInfo { get; set; } = "The setup will install {0} on this computer.";
        private string InstallInfoWithPdfArchitect { get; set; } = "The setup will install {0} and {1} on this computer.";
        private string UpdateInfo { get; set; } = "The setup will update {0} on this computer.";
        private string LanguageNotInSetupToolTip { get; set; } = "This language is available in {0}, but not in the setup.";
        private string WelcomeTo { get; set; } = "Welcome to {0}";

        public string FormatInstallInfo(string productName) => string.Format(InstallInfo, productName);

        public string FormatInstallInfoWithPdfArchitect(string productName, string pdfArchitectName) =>
            string.Format(InstallInfoWithPdfArchitect, productName, pdfArchitectName);

        public string FormatUpdateInfo(string productName) => string.Format(UpdateInfo, productName);
        /// <summary>
        /// The tooltip's {0} is the product name, whereas LanguageNotInSetup's {0} is the language
        /// name.
        /// </summary>
        public string FormatLanguageNotInSetupToolTip(string productName) => string.Format(LanguageNotInSetupToolTip, productName);
        public string FormatWelcomeTo(string productName) => string.Format(WelcomeTo, productName);
    }

    /// <summary>
    /// All texts here are fixed labels without placeholders.
    /// </summary>
    public class TrialExpiredViewTranslation : ITranslatable
    {
        public string CustomerSetupTrialExpired { get; private set; } = "The trial of the customer setup has expired";
        public string HelloTaldario { get; private set; } = "Hello taldario team,";
        public string ProductIdLabel { get; private set; } = "Product ID:";
        public string ExpirationDateLabel { get; private set; } = "Expiration date:";
        public string YourTrialExpiredOn { get; private set; } = "Your trial expired on";
    }
}
