/*
 * Drives the setup's start page as one workflow step: it mirrors a shared UserInput into bindable
 * properties, validates and activates a license key, and waits until the user starts the
 * installation. ExecuteWorkflowStep swaps in the workflow's UserInput, runs Init to push its
 * values through the property setters, signals InitCompleted, then waits on a task that only
 * StartInstall completes, after its license, path-access and confirmation checks pass. License
 * activation goes through a checker built from the current proxy settings, and it is rerun when
 * the key, the proxy or the language changes. When the page loads, a cancellable update check runs
 * and exits the process if an update was launched.
 */
using taldario.LicenseValidator.Interface;
using taldario.LicenseValidator.Interface.Data;
using taldario.LicenseValidator.Interface.Tools;
using NLog;
using taldario.Obsidian;
using taldario.Obsidian.Interaction.DialogInteractions;
using taldario.Obsidian.Trigger;
using Optional;
using taldario.PDFCreator.Setup.GUI.Banners;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using taldario.PDFCreator.Setup.Shared.Utilities.WindowsApi;
using SystemInterface;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Translatable;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class StartViewModel : TranslatableViewModelBase<StartViewTranslation>, IWorkflowViewModel, IStartViewModel
    {
        /// <summary>
        /// Every setter writes through to this object. The constructor's instance is replaced by
        /// the workflow's in ExecuteWorkflowStep, so values written before that go to the discarded
        /// object.
        /// </summary>
        private UserInput _userInput;
        private readonly IEditionProperties _editionProperties;
        private readonly ITranslationUpdater _translationUpdater;
        private readonly ILicenseCheckerBuilder _licenseCheckerBuilder;
        /// <summary>
        /// Stays null while license checking is disabled or before Init calls UpdateLicenseChecker;
        /// CheckLicenseKey returns early in that state.
        /// </summary>
        private ILicenseChecker _licenseChecker;
        /// <summary>
        /// Result of the last activation attempt; FinalLicenseCheck saves it only when it holds an
        /// Activation rather than a LicenseError.
        /// </summary>
        private Option<Activation, LicenseError> _activation;
        private readonly ITranslationHelper _translationHelper;
        private readonly IInteractionInvoker _interactionInvoker;
        private readonly ILicenseStatusHelper _licenseStatusHelper;
        private readonly ISetupStatusProvider _setupStatusProvider;
        private readonly IInstallDirectoryHelper _installDirectoryHelper;
        private readonly IUpdateManager _updateManager;
        private readonly IEnvironment _environment;
        private readonly IInteractionRequest _interactionRequest;
        private readonly IBannerManagerFactory _bannerManagerFactory;
        private readonly IKernel32Wrapper _kernel32Wrapper;
        private Language _currentLanguage;
        private LicenseStatus _licenseStatus;
        private readonly LicenseKeySyntaxChecker _licenseKeySyntaxChecker = new LicenseKeySyntaxChecker();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Completed only by StartInstall; ExecuteWorkflowStep awaits it, and StartView_OnLoaded
        /// uses it to cancel the update check.
        /// </summary>
        private readonly TaskCompletionSource<object> TaskCompletionSource = new TaskCompletionSource<object>();
        /// <summary>
        /// Completed once Init has applied the workflow's UserInput, including the startup license
        /// check, and exposed through InitCompleted.
        /// </summary>
        private TaskCompletionSource<bool> InitCompletedSource { get; } = new TaskCompletionSource<bool>();
        private IPdfArchitectTool _architectTool;
        /// <summary>
        /// The ShowLicense, ProxySettings and StartInstall commands are all built against this same
        /// lock.
        /// </summary>
        private readonly Lock _commandLock = new Lock();

        public StartViewModel(IEditionProperties editionProperties,
            ITranslationUpdater translationUpdater, ITranslationHelper translationHelper,
            ILicenseCheckerBuilder licenseCheckerBuilder, IInteractionRequest interactionRequest,
            IInteractionInvoker interactionInvoker,
            IPdfArchitectTool architectTool,
            ILicenseStatusHelper licenseStatusHelper, IUrlOpenCommand urlOpenCommand,
            IUpdateManager updateManager,
            IEnvironment environment,
            ISetupStatusProvider setupStatusProvider,
            IInstallDirectoryHelper installDirectoryHelper,
            IBannerManagerFactory bannerManagerFactory,
            ShowLicenseCommand showLicenseCommand,
            IKernel32Wrapper kernel32Wrapper) : base(translationUpdater)
        {
            _architectTool = architectTool;
            _userInput = new UserInput();
            _editionProperties = editionProperties;
            _translationUpdater = translationUpdater;
            _translationHelper = translationHelper;
            _licenseCheckerBuilder = licenseCheckerBuilder;
            _interactionRequest = interactionRequest;
            _interactionInvoker = interactionInvoker;
            _licenseStatusHelper = licenseStatusHelper;
            _setupStatusProvider = setupStatusProvider;
            _installDirectoryHelper = installDirectoryHelper;
            _bannerManagerFactory = bannerManagerFactory;
            _updateManager = updateManager;
            _environment = environment;
            _kernel32Wrapper = kernel32Wrapper;

            UrlOpenCommand = urlOpenCommand;
            ShowLicenseCommand = showLicenseCommand.ToExclusive(_commandLock);
            ToggleAdvancedOptionsCommand = new DelegateCommand(ToggleAdvancedOptionsExecute);
            SelectInstallDirectoryCommand = new DelegateCommand(SelectInstallDirectoryCommandExecute);
            ProxySettingsCommand = new ExclusiveAsyncCommand(ProxySettingsExecute, _commandLock);
            CheckLicenseKeyCommand = new AsyncCommand(CheckLicenseKey);
            StartInstallCommand = new ExclusiveAsyncCommand(StartInstall, _commandLock);

            Languages = _translationHelper.GetAvailableLanguages();
            // With an EmptyLicenseCheckerBuilder no checker is ever built. FinalLicenseCheck then
            // returns true at once, and CheckLicenseKey returns because the checker is null.
            LicenseCheckIsEnabled = !(_licenseCheckerBuilder is EmptyLicenseCheckerBuilder);

            // Initial status before any key is checked; Init replaces it when license checking is
            // enabled.
            LicenseStatus = new LicenseStatus(false, Translation.PleaseEnterLicenseKey, ActivationMethod.None);
        }

        /// <summary>
        /// Based on https://msdn.microsoft.com/windows/win32/sysinfo/operating-system-version#_win32_determining_system_version
        /// Windows 7 is Windows 6.1
        /// Windows server 2008 is Windows 6.1
        /// </summary>
        /// <returns>True, if the operating system is Windows 7, Windows 2008 or lower</returns>
        private bool IsLowerOrEqualsWindows7OrWindows2008R2()
        {
            var version = _kernel32Wrapper.GetVersionEx();

            // Example: 6.1 gives true, and 5.1 gives true because the major version is below 6.
            // 6.2 gives false because the minor version exceeds 1, and 10.0 gives false because
            // the major version exceeds 6.
            return version.dwMajorVersion < 6 || (version.dwMajorVersion == 6 && version.dwMinorVersion <= 1);
        }

        public bool IsNotSupportedOperatingSystem => IsLowerOrEqualsWindows7OrWindows2008R2();

        public string InstallInfoText
        {
            get
            {
                // The plain install text is used when no offer is configured, when the latest tool
                // version is already installed, or when the option is not selected. Only otherwise
                // does the text name the extra product.
                if (_editionProperties.OfferPdfArchitect == PdfArchitectOfferOptions.NoOffers || _architectTool.LatestVersionIsInstalled() || !PdfArchitectIsSelected)
                    return Translation.FormatInstallInfo(_editionProperties.ProductName);
                return Translation.FormatInstallInfoWithPdfArchitect(_editionProperties.ProductName, "PDF Architect");
            }
        }

        public string UpdateInfoText => Translation.FormatUpdateInfo(_editionProperties.ProductName);

        public string PDFCreatorDescription1Text
        {
            get
            {
                if (_editionProperties.PDFCreatorEdition == Edition.Server)
                {
                    return Translation.PDFCreatorDescription1Server;
                }

                return Translation.PDFCreatorDescription1;
            }
        }

        public string LanguageNotInSetupToolTipText => Translation.FormatLanguageNotInSetupToolTip(_editionProperties.ProductName);

        public string WelcomeToText => Translation.FormatWelcomeTo(_editionProperties.ProductName);
        /// <summary>
        /// Filled in by OnTranslationChanged once a language has been set.
        /// </summary>
        public string LanguageOnlyInApplicationText { get; set; } = "";

        public bool InstallPDFCreator { get; set; } = true;

        public Language CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                // Keeps the shared input's language code in step with the selection.
                _userInput.LanguageIso2LetterCode = _currentLanguage.Iso2;

                // Rebuilds the translation source for the new language and hands it to the
                // updater, so the page texts switch language.
                var translationSource = _translationHelper.BuildTranslationSource(value);
                _translationUpdater.UpdateTranslationSource(translationSource);

                RaisePropertyChanged(nameof(CurrentLanguage));
                // Starts loading banners for the new language in the background, so the language
                // switch does not wait on them.
                PreLoadBanners(_userInput.LanguageIso2LetterCode);
            }
        }

        public IEnumerable<Language> Languages { get; private set; }

        public bool DesktopShortcutIsSelected
        {
            get { return _userInput.DesktopShortcutIsSelected; }
            set
            {
                _userInput.DesktopShortcutIsSelected = value;
                RaisePropertyChanged(nameof(DesktopShortcutIsSelected));
            }
        }

        public string InstallDirectory
        {
            get
            {
                return _userInput.InstallDirectory;
            }
            set
            {
                // The helper may adjust the chosen path before it is stored, so the getter returns
                // the adjusted value rather than the raw input.
                _userInput.InstallDirectory = _installDirectoryHelper.EnsurePDFCreatorFolder(value);

                RaisePropertyChanged(nameof(InstallDirectory));
            }
        }

        public string InstallButtonText
        {
            get
            {
                if (IsUpdate)
                {
                    return Translation.Update;
                }

                return Translation.Install;
            }
        }

        public string LicenseKey
        {
            get { return _userInput.LicenseKey; }
            // The setter discards the returned task, so a bound key change starts the check
            // without waiting for it.
            set { SetAndActivateLicenseKey(value, false); }
        }

        private Task SetAndActivateLicenseKey(string licenseKey, bool skipCache)
        {
            // Both the comparison below and the stored key use the normalized form.
            licenseKey = _licenseKeySyntaxChecker.NormalizeLicenseKey(licenseKey);

            // Skips a repeated check when the key equals the key of the current license status,
            // unless skipCache forces it, as Init does for the startup key.
            if (LicenseStatus.LicenseKey == licenseKey && !skipCache)
                return Task.CompletedTask;

            _userInput.LicenseKey = licenseKey;
            RaisePropertyChanged(nameof(LicenseKey));

            // Returns the check's task so that Init can await the activation result.
            return CheckLicenseKeyCommand.ExecuteAsync(null);
        }

        public bool PdfArchitectIsSelected
        {
            // Reports false whenever the edition offers nothing, even if the stored input flag is
            // true.
            get { return _userInput.PdfArchitectIsSelected && _editionProperties.OfferPdfArchitect != PdfArchitectOfferOptions.NoOffers; }
            set
            {
                _userInput.PdfArchitectIsSelected = value;
                RaisePropertyChanged(nameof(PdfArchitectIsSelected));
                // InstallInfoText depends on this selection, so it is refreshed as well.
                RaisePropertyChanged(nameof(InstallInfoText));
            }
        }

        public bool Images2PdfIsSelected
        {
            get { return _userInput.Images2PdfIsSelected; }
            set
            {
                _userInput.Images2PdfIsSelected = value;
                RaisePropertyChanged(nameof(Images2PdfIsSelected));
            }
        }

        public bool HotFolderIsSelected
        {
            get { return _userInput.HotFolderIsSelected; }
            set
            {
                _userInput.HotFolderIsSelected = value;
                RaisePropertyChanged(nameof(HotFolderIsSelected));
            }
        }

        public bool WindowsExplorerIntegrationIsSelected
        {
            // The checkbox is the inverse of the stored DisableContextMenu flag: selecting it
            // clears the flag.
            get { return !_userInput.DisableContextMenu; }
            set
            {
                _userInput.DisableContextMenu = !value;
                RaisePropertyChanged(nameof(WindowsExplorerIntegrationIsSelected));
            }
        }

        public bool LicenseCheckIsEnabled { get; }
        public bool IsUpdate => _setupStatusProvider.Status.IsUpdate;
        public Task InitCompleted => InitCompletedSource.Task;
        public string InstallPdfArchitectText => "PDF Architect";

        private void UpdateLicenseChecker(UserInput userInput)
        {
            // Leaves _licenseChecker null when license checks are disabled.
            if (!LicenseCheckIsEnabled)
                return;

            // The checker is created with the proxy settings, so it is rebuilt whenever they
            // change. Init calls this, and so does the proxy dialog after success.
            _licenseChecker = _licenseCheckerBuilder.GetLicenseChecker(userInput.ProxySettings);
        }

        private void SelectInstallDirectoryCommandExecute(object obj)
        {
            // Opens the folder browser at the current directory; the directory changes only when
            // the dialog reports success.
            var interaction = new FolderBrowserInteraction { Description = Translation.InstallDirectory, SelectedPath = InstallDirectory };
            _interactionInvoker.Invoke(interaction);

            if (interaction.Success)
                InstallDirectory = interaction.SelectedPath;
        }

        private async Task ProxySettingsExecute(object obj)
        {
            // Prefills the dialog with the current proxy values.
            var interaction = new ProxySettingsInteraction(_userInput.ProxySettings.ProxyAddress,
                _userInput.ProxySettings.ProxyUsername, _userInput.ProxySettings.ProxyPassword);

            await _interactionRequest.RaiseAsync(interaction);

            if (interaction.Success)
            {
                _userInput.ProxySettings.ProxyAddress = interaction.Address;
                Logger.Debug("User entered proxy address: " + _userInput.ProxySettings.ProxyAddress);
                _userInput.ProxySettings.ProxyUsername = interaction.Username;
                _userInput.ProxySettings.ProxyPassword = interaction.Password;

                // Builds a new checker with the new proxy settings and rechecks the key through
                // it.
                UpdateLicenseChecker(_userInput);
                await CheckLicenseKeyCommand.ExecuteAsync(null);
            }
        }

        private async Task StartInstall(object o)
        {
            // The checks run in order and stop at the first failure; the workflow step is released
            // only when all of them pass. Example: with InstallPDFCreator false, the user is asked
            // whether to install, and answering No keeps the page open.
            if (await FinalLicenseCheck() == false)
                return;

            if (await CheckInstallPathAccess() == false)
                return;

            if (!InstallPDFCreator && await QueryInstallPdfCreator() == false)
                return;

            // Completing this releases ExecuteWorkflowStep and cancels the update check started in
            // StartView_OnLoaded.
            TaskCompletionSource.SetResult(null);
        }

        private async Task<bool> QueryInstallPdfCreator()
        {
            var interaction = new MessageInteraction(Translation.InstallPdfCreatorInfo, MessageOptions.YesNo, MessageIcon.Info);
            await _interactionRequest.RaiseAsync(interaction);
            // Only a Yes answer counts as consent; any other response returns false.
            return interaction.Response == MessageResponse.Yes;
        }

        private async Task<bool> FinalLicenseCheck()
        {
            // Offline activation or disabled license checks skip this validation entirely.
            if (OfflineActivationIsEnabled || !LicenseCheckIsEnabled)
                return true;

            if (!LicenseStatus.LicenseIsValid)
            {
                Logger.Error("License is invalid: " + LicenseStatus.StatusString);
                var interaction = new MessageInteraction(Translation.LicenseActivationFailed, MessageOptions.OK, MessageIcon.Warning);
                await _interactionRequest.RaiseAsync(interaction);
                return false;
            }

            try
            {
                // MatchSome saves only when the last attempt produced an Activation; a
                // LicenseError result saves nothing.
                _activation.MatchSome(a =>
                {
                    _licenseChecker.SaveActivation(a);
                });
            }
            catch (Exception ex)
            {
                // A failure to save blocks the install, and the exception message is shown below
                // the retry text.
                Logger.Error("Error saving activation: " + ex.Message);
                var msg = Translation.RetrySavingActivation + Environment.NewLine + Environment.NewLine +
                          ex.Message;
                var interaction = new MessageInteraction(msg, MessageOptions.OK, MessageIcon.Error);
                
                _interactionRequest.Raise(interaction);
                return false;
            }

            return true;
        }

        private async Task<bool> CheckInstallPathAccess()
        {
            // On success nothing else happens; on failure the user is told, and the advanced
            // options are expanded.
            if (_installDirectoryHelper.CheckAccess(InstallDirectory))
                return true;

            var interaction = new MessageInteraction(Translation.NoAccessToPath, MessageOptions.OK, MessageIcon.Error);
            await _interactionRequest.RaiseAsync(interaction);

            // Forces the advanced options open and raises the change so the view shows them.
            ExpandAdvancedOptions = true;
            RaisePropertyChanged(nameof(ExpandAdvancedOptions));

            return false;
        }

        public bool OfflineActivationIsEnabled
        {
            get { return _userInput.OfflineActivationIsEnabled; }
            set
            {
                _userInput.OfflineActivationIsEnabled = value;
                RaisePropertyChanged(nameof(OfflineActivationIsEnabled));
                RaisePropertyChanged(nameof(InstallButtonText));
            }
        }

        private async Task CheckLicenseKey(object o)
        {
            // Nothing is checked before Init has built a checker, or when checks are disabled.
            if (_licenseChecker == null)
                return;

            // With offline activation the status is left as it is.
            if (OfflineActivationIsEnabled)
                return;

            if (string.IsNullOrEmpty(LicenseKey))
            {
                // An empty key yields an invalid status carrying a link for obtaining a license.
                LicenseStatus = new LicenseStatus(false, Translation.PleaseEnterLicenseKey, ActivationMethod.None,
                    new HyperLink(_editionProperties.GetLicenseUrl, Translation.GeneralLicenseKeyHyperLinkText));
                return;
            }

            // The syntax is checked locally before any activation is attempted.
            if (_licenseKeySyntaxChecker.ValidateLicenseKey(LicenseKey) != ValidationResult.Valid)
            {
                LicenseStatus = new LicenseStatus(false, Translation.InvalidLicenseKeySyntax, ActivationMethod.None);
                return;
            }

            // Shows a checking state while activation runs.
            LicenseStatus = new LicenseStatus(false, Translation.CheckingLicenseKey, ActivationMethod.None);

            // Activation runs on a thread-pool thread. Its result is kept for FinalLicenseCheck
            // and turned into the displayed status.
            _activation = await Task.Run(() => _licenseChecker.ActivateWithKey(LicenseKey));
            LicenseStatus = _licenseStatusHelper.DetermineLicenseStatus(_activation, Translation);
        }

        public LicenseStatus LicenseStatus
        {
            get { return _licenseStatus; }
            private set
            {
                // The private setter raises the change notification, so every status update
                // reaches the view.
                _licenseStatus = value;
                RaisePropertyChanged(nameof(LicenseStatus));
            }
        }

        private void ToggleAdvancedOptionsExecute(object obj)
        {
            ExpandAdvancedOptions = !ExpandAdvancedOptions;
            RaisePropertyChanged(nameof(ExpandAdvancedOptions));

            // Records in the shared input that the user opened the section; closing it again does
            // not clear the flag.
            if (ExpandAdvancedOptions)
                _userInput.UserOpenedAdvancedSettings = true;
        }

        public IAsyncCommand StartInstallCommand { get; }
        public IAsyncCommand ProxySettingsCommand { get; }
        public ICommand SelectInstallDirectoryCommand { get; }
        public ICommand ToggleAdvancedOptionsCommand { get; }
        public AsyncCommand CheckLicenseKeyCommand { get; }
        public ICommand UrlOpenCommand { get; }
        public ICommand ShowLicenseCommand { get; }
        /// <summary>
        /// A plain auto-property, so code that changes it must raise the change notification
        /// itself, as the toggle and the path check do.
        /// </summary>
        public bool ExpandAdvancedOptions { get; set; }

        public event EventHandler ClosingRequest;

        /// <summary>
        /// The start page is part of every run.
        /// </summary>
        public bool IsStepRequired(UserInput userInput)
        {
            return true;
        }

        public async Task ExecuteWorkflowStep(UserInput userInput)
        {
            // Replaces the constructor's UserInput with the workflow's, so all later setters write
            // into the shared object.
            _userInput = userInput;
            await Init();
            InitCompletedSource.SetResult(true);
            // Holds the workflow here until StartInstall completes the task.
            await TaskCompletionSource.Task;
        }

        private async Task Init()
        {
            // The language goes first so the translations are switched before the license status
            // texts below are produced.
            CurrentLanguage = _translationHelper.FindBestLanguage(_userInput.LanguageIso2LetterCode);
            // Each value goes through its setter, so the view gets change notifications and side
            // effects such as the directory adjustment apply.
            InstallDirectory = _userInput.InstallDirectory;
            DesktopShortcutIsSelected = _userInput.DesktopShortcutIsSelected;
            PdfArchitectIsSelected = _userInput.PdfArchitectIsSelected;
            HotFolderIsSelected = _userInput.HotFolderIsSelected;
            Images2PdfIsSelected = _userInput.Images2PdfIsSelected;
            OfflineActivationIsEnabled = _userInput.OfflineActivationIsEnabled;

            if (LicenseCheckIsEnabled)
            {
                UpdateLicenseChecker(_userInput);

                // A key passed in the input wins. Otherwise the checker's saved key is used, or an
                // empty string when none is saved.
                var licenseKeyFromParameters = _userInput.LicenseKey;
                if (string.IsNullOrWhiteSpace(licenseKeyFromParameters))
                    licenseKeyFromParameters = _licenseChecker.GetSavedLicenseKey().ValueOr("");

                // skipCache forces the check even when the key matches the current status.
                await SetAndActivateLicenseKey(licenseKeyFromParameters, true);
            }
        }

        /// <summary>
        /// Shown only for the PdfCreatorPro offer option, and only while the latest tool version is
        /// not installed.
        /// </summary>
        public bool ShowPdfArchitect => _editionProperties.OfferPdfArchitect == PdfArchitectOfferOptions.PdfCreatorPro &&
                                        !(_architectTool.LatestVersionIsInstalled());

        public bool ShowHotFolder => _editionProperties.OfferHotFolder;

        public bool ShowImages2Pdf => _editionProperties.OfferImages2Pdf;

        public bool WindowsExplorerIntegration => _editionProperties.WindowsExplorerIntegration;

        public bool ShowProxyConfig => _editionProperties.ShowProxyConfig;

        private void PreLoadBanners(string language)
        {
            //Use Task.Run to not block the UI
            Task.Run(() =>
            {
                _bannerManagerFactory.BuildBannerManager(language).LoadBanners();
            });
        }

        public CloseButtonAction CloseButton() => CloseButtonAction.CloseWithWarning;

        public async Task StartView_OnLoaded()
        {           
            // Cancelled once the installation is started, so a pending update check stops.
            var cts = new CancellationTokenSource();

            //Close token when installer has finished
            var unused = Task.Run(async () => {
                await TaskCompletionSource.Task;
                cts.Cancel();
            });

            // If the update manager reports that an update was launched, the setup process exits
            // with code 0.
            if (await _updateManager.CheckAndMaybeInstallUpdate(cts.Token))
            {
                Logger.Debug("Update was launched");
                _environment.Exit(0);
            }
        }        

        protected override void OnTranslationChanged()
        {
            // Rechecks the key on a language change, so the status string is rebuilt from the new
            // translation.
            if (LicenseCheckIsEnabled)
                CheckLicenseKeyCommand.Execute(null);

            RaisePropertyChanged(nameof(WelcomeToText));
            RaisePropertyChanged(nameof(UpdateInfoText));
            RaisePropertyChanged(nameof(PDFCreatorDescription1Text));
            RaisePropertyChanged(nameof(InstallInfoText));

            // The language name is available only after CurrentLanguage has been set.
            if (_currentLanguage != null)
            {
                LanguageOnlyInApplicationText = string.Format(Translation.LanguageNotInSetup, _currentLanguage.CommonName);
                RaisePropertyChanged(nameof(LanguageOnlyInApplicationText));
            }

            RaisePropertyChanged(nameof(LanguageNotInSetupToolTipText));
            RaisePropertyChanged(nameof(InstallButtonText));
            RaisePropertyChanged(nameof(InstallPdfArchitectText));
        }
    }
}
