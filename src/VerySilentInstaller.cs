/*
 * Installs without UI. The license, write access to the install directory and the service logon
 * are checked in that order, and the first failure returns its own exit reason before the setup
 * runner starts. When all three pass, it awaits the runner and returns the exit reason from its
 * result.
 */
using System.Threading.Tasks;
using taldario.LicenseValidator.Interface;
using NLog;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI
{
    public class VerySilentInstaller : IVerySilentInstaller
    {
        private readonly ILicenseCheckerBuilder _licenseCheckerBuilder;
        private readonly ILicenseStatusHelper _licenseStatusHelper;
        private readonly ISetupRunner _setupRunner;
        private readonly IInstallDirectoryHelper _installDirectoryHelper;
        private readonly IServiceLogonCheckHelper _serviceLogonCheckHelper;

        public VerySilentInstaller(ILicenseCheckerBuilder licenseCheckerBuilder,
            ILicenseStatusHelper licenseStatusHelper, ISetupRunner setupRunner,
            IInstallDirectoryHelper installDirectoryHelper, IServiceLogonCheckHelper serviceLogonCheckHelper)
        {
            _licenseCheckerBuilder = licenseCheckerBuilder;
            _licenseStatusHelper = licenseStatusHelper;
            _setupRunner = setupRunner;
            _installDirectoryHelper = installDirectoryHelper;
            _serviceLogonCheckHelper = serviceLogonCheckHelper;
        }

        public async Task<ExitReason> Run(UserInput userInput)
        {
            if (!DoLicenseCheck(userInput))
                return ExitReason.LicenseCheckFailed;

            if (!_installDirectoryHelper.CheckAccess(userInput.InstallDirectory))
                return ExitReason.NoAccessToInstallPath;

            if (!CheckServiceLogon(userInput))
                return ExitReason.InvalidServiceLogon;

            var setupResult = await _setupRunner.RunInstall(userInput);
            return setupResult.ExitReason;
        }

        private bool DoLicenseCheck(UserInput userInput)
        {
            // The type check alone decides the skip: with the empty builder, no checker is built
            // and no activation is saved.
            if (_licenseCheckerBuilder is EmptyLicenseCheckerBuilder)
                return true; // skip license check

            var licenseChecker = _licenseCheckerBuilder.GetLicenseChecker(userInput.ProxySettings);
            // The activation is tried without saving so that nothing is stored unless the status
            // below counts as valid.
            var activationOption = licenseChecker.ActivateWithoutSaving(userInput.LicenseKey);
            var licenseStatus = _licenseStatusHelper.DetermineLicenseStatus(activationOption, new Shared.Translations.ActivationTranslation());

            if (!licenseStatus.LicenseIsValid)
            {
                // The translated status string is logged, and the caller then returns
                // LicenseCheckFailed.
                Logger.Error("License check failed: "+ licenseStatus.StatusString);
                return false;
            }

            // The activation is saved only when the option holds a value; an empty option is
            // skipped without error.
            activationOption.MatchSome(a => licenseChecker.SaveActivation(a));

            return true;
        }

        private bool CheckServiceLogon(UserInput userInput)
        {
            // A blank service username passes the check and ignores any service password.
            if (string.IsNullOrWhiteSpace(userInput.ServiceUsername))
                return true;
            return _serviceLogonCheckHelper.CanLogon(userInput.ServiceUsername, userInput.ServicePassword);
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
