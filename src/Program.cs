/*
 * Entry point that wires the setup's objects by hand and runs a SetupWorkflow built from them.
 * Services used by both silent and wizard runs, such as the edition properties, status provider,
 * MSI helper and setup runner, are fields created once per Program. Every consumer therefore gets
 * the same instances and the same SetupStatus. BuildWorkflow hands the workflow the launch
 * conditions, install checks, very silent installer and a deferred launcher. The WPF window, its
 * view models and the wizard steps are built only when the workflow asks for the main window.
 */
using System;
using System.Collections.Generic;
using SystemInterface;
using SystemInterface.IO;
using SystemInterface.Microsoft.Win32;
using taldario.Banners.Helper;
using taldario.LicenseValidator.Interface.Tools;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Banners;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.LaunchConditions;
using taldario.PDFCreator.Setup.GUI.ViewModels;
using taldario.PDFCreator.Setup.GUI.Views;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Interfaces;
using taldario.PDFCreator.Setup.Shared.Translations;
using taldario.PDFCreator.Setup.Shared.Utilities.WindowsApi;
using WixSharp.UI;
using WixSharpHelpers;

namespace taldario.PDFCreator.Setup.GUI
{
    /// <summary>
    /// The start: creates the classes by hand and runs the workflow. The wizard side (WPF) is built
    /// only when the main window is launched, so silent installs never load a WPF type.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the edition settings are ready
        /// when the constructor builds the helpers that need them.
        /// </summary>
        private readonly IEditionProperties _editionProperties = EditionProperties.FromSettings();
        private readonly TranslationUpdater _translationUpdater = new TranslationUpdater();
        /// <summary>
        /// One status object is passed to the launch condition, install checks and view models.
        /// This is how an update flag or an exit reason set in one place reaches the others.
        /// </summary>
        private readonly SetupStatusProvider _setupStatusProvider = new SetupStatusProvider();
        private readonly IProcessStarter _processStarter = new ProcessStarter();
        private readonly IDownloader _downloader = new Downloader();
        private readonly IRegistry _registry = new RegistryWrap();
        private readonly MsiHelper _msiHelper = new MsiHelper();
        private readonly InstallProperties _installProperties = new InstallProperties();
        private readonly LoggingHelper _loggingHelper;
        private readonly UserInputHelper _userInputHelper;
        private readonly InstallDirectoryHelper _installDirectoryHelper;
        private readonly ILicenseCheckerBuilder _licenseCheckerBuilder;
        private readonly LicenseStatusHelper _licenseStatusHelper = new LicenseStatusHelper();
        private readonly ServiceLogonCheckHelper _serviceLogonCheckHelper = new ServiceLogonCheckHelper();
        private readonly PdfArchitectTool _pdfArchitectTool;
        private readonly SetupRunner _setupRunner;
        private readonly CurrentVersionHelper _currentVersionHelper;

        [STAThread]
        public static int Main(string[] args)
        {
            // The workflow's ExitReason becomes the process exit code through its numeric value.
            return (int)new Program().BuildWorkflow().Run(args);
        }

        private Program()
        {
            var file = new FileWrap();
            var path = new PathWrap();
            var runtimeFileLocationProvider = new RuntimeFileLocationProvider();
            var printerHelper = new PrinterHelper();
            _loggingHelper = new LoggingHelper(file);
            _userInputHelper = new UserInputHelper(_editionProperties, new DefaultInstallPathProvider(_editionProperties));

            _installDirectoryHelper = new InstallDirectoryHelper(new DirectoryWrap(), _editionProperties);
            // Editions without a licence product get the empty builder, so every consumer receives
            // an ILicenseCheckerBuilder either way.
            _licenseCheckerBuilder = _editionProperties.LicenseProduct == null
                ? (ILicenseCheckerBuilder)new EmptyLicenseCheckerBuilder()
                : new LicenseCheckerBuilder(_editionProperties);
            // The download properties are chosen by edition before the tool is built; see
            // GetPdfArchitectDownloadProperties.
            _pdfArchitectTool = new PdfArchitectTool(runtimeFileLocationProvider, _processStarter, path, file,
                _downloader, GetPdfArchitectDownloadProperties(), _registry);
            // The GenericSetup over the package file is wrapped in a Lazy. It is created only when
            // the wrapper first uses it, not while Program is constructed.
            _setupRunner = new SetupRunner(new SetupParamsHelper(), new InnoSetupHelper(_registry), printerHelper,
                new PrinterInstaller(runtimeFileLocationProvider, _editionProperties, _processStarter, printerHelper, file, path),
                new SettingsBackup(), _pdfArchitectTool, _editionProperties, _userInputHelper, _translationUpdater,
                _msiHelper, new GenericSetupWrapper(new Lazy<GenericSetup>(() => new GenericSetup(runtimeFileLocationProvider.PackageFile))),
                _processStarter, _registry, _installProperties, new WebToolsTrackingHelper());
            // Takes the finished setup runner, so this assignment must stay after the one above.
            _currentVersionHelper = new CurrentVersionHelper(_setupRunner);
        }

        private SetupWorkflow BuildWorkflow()
        {
            // The installed-version check is the only launch condition. It writes IsUpdate and the
            // exit reason into the shared status.
            var launchConditions = new List<ILaunchCondition>
            {
                new InstalledVersionCondition(_msiHelper, _editionProperties, _setupStatusProvider, _setupRunner)
            };
            var installCheckRunner = new InstallCheckRunner(_setupStatusProvider, _editionProperties, _currentVersionHelper,
                new MachineInfoHelper(), new PDFCreatorRegistryHelper(_registry, _editionProperties), _installProperties,
                new ArchitectureHelper());
            var verySilentInstaller = new VerySilentInstaller(_licenseCheckerBuilder, _licenseStatusHelper, _setupRunner,
                _installDirectoryHelper, _serviceLogonCheckHelper);

            // Passing BuildMainWindowLauncher as a delegate postpones every view, view model and
            // step until LaunchMainWindow is called. The build is repeated on each call.
            return new SetupWorkflow(launchConditions, _setupRunner, _userInputHelper, installCheckRunner,
                new CommandLineHelper(), new DeferredMainWindowLauncher(BuildMainWindowLauncher), verySilentInstaller,
                _loggingHelper);
        }

        /// <summary>
        /// Terminal Server and Free editions get their own download properties. Every other
        /// edition, Server included, falls through to the B2B set.
        /// </summary>
        private PdfArchitectDownloadProperties GetPdfArchitectDownloadProperties()
        {
            var builder = new PdfArchitectDownloadPropertiesBuilder();
            switch (_editionProperties.PDFCreatorEdition)
            {
                case Edition.TerminalServer:
                    return builder.GetPdfArchitectDownloadPropertiesTs();
                case Edition.Free:
                    return builder.GetPdfArchitectDownloadPropertiesB2C();
                default:
                    return builder.GetPdfArchitectDownloadPropertiesB2B();
            }
        }

        /// <summary>
        /// The wizard: main window, its view model and one step per screen, in the order they run.
        /// </summary>
        private IMainWindowLauncher BuildMainWindowLauncher()
        {
            // One InteractionRequest goes to the start, offline-activation and service-config view
            // models, the licence command and the main window view model. Every dialog request
            // therefore reaches the single handler that MainWindow registers.
            var interactionRequest = new InteractionRequest();
            var urlOpenCommand = new UrlOpenCommand(_processStarter);
            // The same provider goes to the ad-offer progress view model and to the launcher.
            // MainWindow sets itself on it when it receives this provider.
            var windowHandleProvider = new WindowHandleProvider();
            var bannerManagerFactory = new BannerManagerFactory();
            var directoryObjectPicker = new DirectoryObjectPicker();
            var isFree = _editionProperties.PDFCreatorEdition == Edition.Free;

            var onlineVersionHelper = new OnlineVersionHelper(_editionProperties, _currentVersionHelper, _downloader, new ReleaseInfoParser());
            var updateManager = new UpdateManager(onlineVersionHelper, _currentVersionHelper, _downloader, _processStarter);

            // The four common steps come first. The edition-specific service step and the
            // progress, final and error steps are appended after them, in that order.
            var steps = new List<IWorkflowStep>
            {
                new WorkflowStep<TrialExpiredView>(Workflow.WorkflowStep.TrialExpired,
                    new TrialExpiredViewModel(_translationUpdater, _editionProperties, new TrialExpirationHelper(), new EmailHelper(_processStarter))),
                new WorkflowStep<CheckForRunningAppsView>(Workflow.WorkflowStep.CheckForRunningApps,
                    new CheckForRunningAppsViewModel(_translationUpdater, new MutexHelper(), new PDFCreatorStandbyHelper())),
                new WorkflowStep<StartView>(Workflow.WorkflowStep.Start,
                    new StartViewModel(_editionProperties, _translationUpdater, new TranslationHelper(), _licenseCheckerBuilder,
                        interactionRequest, new InteractionInvoker(), _pdfArchitectTool, _licenseStatusHelper, urlOpenCommand,
                        updateManager, new EnvironmentWrap(), _setupStatusProvider, _installDirectoryHelper, bannerManagerFactory,
                        new ShowLicenseCommand(interactionRequest), new Kernel32Wrapper())),
                new WorkflowStep<OfflineActivationView>(Workflow.WorkflowStep.OfflineActivation,
                    new OfflineActivationViewModel(_translationUpdater, _licenseCheckerBuilder, _licenseStatusHelper,
                        interactionRequest, urlOpenCommand, new LicenseKeySyntaxChecker()))
            };

            // Server and Terminal Server each add a ServiceConfig step with their own view model
            // over the same ServiceConfigView. Other editions have no service step.
            if (_editionProperties.PDFCreatorEdition == Edition.Server)
                steps.Add(new WorkflowStep<ServiceConfigView>(Workflow.WorkflowStep.ServiceConfig,
                    new ServiceConfigViewModelServer(_translationUpdater, directoryObjectPicker, interactionRequest,
                        _serviceLogonCheckHelper, _setupStatusProvider)));
            if (_editionProperties.PDFCreatorEdition == Edition.TerminalServer)
                steps.Add(new WorkflowStep<ServiceConfigView>(Workflow.WorkflowStep.ServiceConfig,
                    new ServiceConfigViewModelTerminalServer(_translationUpdater, directoryObjectPicker, interactionRequest,
                        _serviceLogonCheckHelper, _setupStatusProvider)));

            // The Free edition gets the ad-offer progress and final view models with banners. All
            // other editions get the plain ones.
            steps.Add(new WorkflowStep<ProgressView>(Workflow.WorkflowStep.Progress, isFree
                ? new ProgressAdOfferViewModel(bannerManagerFactory, _translationUpdater, _setupRunner, _setupStatusProvider,
                    _processStarter, windowHandleProvider)
                : new ProgressViewModel(_translationUpdater, _setupRunner, _setupStatusProvider)));
            steps.Add(new WorkflowStep<FinalView>(Workflow.WorkflowStep.Final, isFree
                ? new FreeFinalViewModel(_translationUpdater, urlOpenCommand, _currentVersionHelper, _editionProperties,
                    bannerManagerFactory, _setupStatusProvider, _processStarter)
                : new FinalViewModel(_translationUpdater, urlOpenCommand, _currentVersionHelper, _editionProperties,
                    _setupStatusProvider, _processStarter)));
            // The error step is kept in a variable because the main window view model receives it
            // separately, besides its place at the end of the list.
            var errorStep = new WorkflowStep<ErrorView>(Workflow.WorkflowStep.Error,
                new ErrorViewModel(_translationUpdater, _setupStatusProvider, _setupRunner, urlOpenCommand));
            steps.Add(errorStep);

            // Set before the view model and window exist, so MainWindow can create the markdown
            // overlay whenever it shows a ShowMarkdownInteraction. Because the property is static,
            // the last assignment wins.
            MainWindow.CreateMarkdownViewModel = () => new MarkdownViewModel(_translationUpdater);
            var viewModel = new MainWindowViewModel(_translationUpdater, _currentVersionHelper, steps, interactionRequest,
                _setupStatusProvider, errorStep, _editionProperties, urlOpenCommand);
            return new MainWindowLauncher(viewModel, windowHandleProvider);
        }

        /// <summary>
        /// Adapts a factory delegate to IMainWindowLauncher by building a fresh launcher for each
        /// call.
        /// </summary>
        private class DeferredMainWindowLauncher : IMainWindowLauncher
        {
            private readonly Func<IMainWindowLauncher> _build;

            public DeferredMainWindowLauncher(Func<IMainWindowLauncher> build)
            {
                _build = build;
            }

            public ExitReason LaunchMainWindow(UserInput userInput)
            {
                return _build().LaunchMainWindow(userInput);
            }
        }
    }
}
