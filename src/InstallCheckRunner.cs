/*
 * Collects facts about a finished or aborted setup run and sends them as one install-check report.
 * InitializeInstallCheckData captures the start time and any installed PdfArchitect version. Run
 * must be called after it and reads those values, the shared setup status and the user's choices.
 * When the edition asks for it, Run also writes the campaign and install id to the registry. Run
 * is meant to be called once at the end of the workflow.
 */
using System;
using System.Collections.Generic;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Interfaces;
using taldario.PDFCreator.Setup.Shared.Utilities.WindowsApi;

namespace taldario.PDFCreator.Setup.GUI
{
    public class InstallCheckRunner : IInstallCheckRunner
    {
        private readonly ISetupStatusProvider _setupStatusProvider;
        private readonly IEditionProperties _editionProperties;
        private readonly ICurrentVersionHelper _versionHelper;
        private readonly IMachineInfoHelper _machineInfoHelper;
        private readonly IPDFCreatorRegistryHelper _pdfCreatorRegistryHelper;
        /// <summary>
        /// These two fields and _startTime are set only by InitializeInstallCheckData and read
        /// later by Run.
        /// </summary>
        private bool _latestPdfArchitectInstalled;
        private Version _alreadyInstalledPdfArchitectVersion;
        private DateTime _startTime;
        private InstallProperties _installProperties;
        private readonly IArchitectureHelper _architectureHelper;

        public InstallCheckRunner(ISetupStatusProvider setupStatusProvider, IEditionProperties editionProperties,
            ICurrentVersionHelper versionHelper, IMachineInfoHelper machineInfoHelper,
            IPDFCreatorRegistryHelper pdfCreatorRegistryHelper, InstallProperties installProperties,
            IArchitectureHelper architectureHelper)
        {
            _architectureHelper = architectureHelper;
            _installProperties = installProperties;
            _setupStatusProvider = setupStatusProvider;
            _editionProperties = editionProperties;
            _versionHelper = versionHelper;
            _machineInfoHelper = machineInfoHelper;
            _pdfCreatorRegistryHelper = pdfCreatorRegistryHelper;
        }

        public void InitializeInstallCheckData()
        {
            // Run reports the elapsed time from this moment, so this must be called before setup
            // work starts.
            _startTime = DateTime.Now;
            _alreadyInstalledPdfArchitectVersion = _machineInfoHelper.GetInstalledPdfArchitectVersion();
            _latestPdfArchitectInstalled = false;
            if (_alreadyInstalledPdfArchitectVersion != null)
            {
                // A major version of 9 or more counts as latest; for example, 9.x and 10.x give
                // true and 8.x gives false. A null version leaves it false.
                _latestPdfArchitectInstalled = _alreadyInstalledPdfArchitectVersion.Major >= 9;
            }
        }

        public void Run(UserInput userInput)
        {
            // Any exception while building or sending the report, or while writing the registry,
            // is caught and dropped, so Run always returns normally.
            try
            {
                var setupStatus = _setupStatusProvider.Status;
                // When the same or a higher version is already installed, nothing is reported and
                // nothing is written to the registry.
                if (setupStatus.ExitReason == ExitReason.SameOrHigherVersionInstalled)
                    return;

                var selectedLanguage = userInput.LanguageIso2LetterCode;
                var updatePdfCreator = setupStatus.IsUpdate;
                var installPdfArchitect = userInput.PdfArchitectIsSelected;
                var showDevelopmentVersion = false;
                var openAdvancedSettings = userInput.UserOpenedAdvancedSettings;

                var exitStatus = GetExitStatus(setupStatus);
                var exitReason = GetExitReason(setupStatus);

                var lastCompletedStep = (int) _setupStatusProvider.Status.CurrentStep;
                // Fractional seconds are cut off by the cast; for example, 95.7 seconds becomes
                // 95.
                var timeToCompleteInSeconds = (int) (DateTime.Now - _startTime).TotalSeconds;
                var numberOfPdfTransfer = 3;
                var setupComponents = GetSetupComponents(userInput);

                var campaign = _editionProperties.Campaign;

                var installCheckProperties = new InstallCheckProperties(_editionProperties.InstallCheckProductID,
                    _versionHelper.GetApplicationVersion(), selectedLanguage, "", "", campaign, updatePdfCreator,
                    installPdfArchitect, userInput.PdfArchitectSecondChanceSelection,
                    showDevelopmentVersion, openAdvancedSettings, exitStatus, lastCompletedStep,
                    timeToCompleteInSeconds, numberOfPdfTransfer, exitReason, _installProperties.InstallId);

                var terminalServerDetection = new TerminalServerDetection(new Kernel32Wrapper());

                // The selected components are joined with commas in the order PdfArchitect,
                // HotFolder, Images2PDF, for example "PdfArchitect,Images2PDF" names when those
                // two are chosen.
                var serverRuntimeProperties = new SetupRuntimeProperties(
                    proxyAddress: userInput.ProxySettings.ProxyAddress,
                    proxyUserName: userInput.ProxySettings.ProxyUsername,
                    proxyPassword: userInput.ProxySettings.ProxyPassword,
                    pdfArchitectLatestInstalled: _latestPdfArchitectInstalled,
                    installedPdfArchitectVersion: _alreadyInstalledPdfArchitectVersion,
                    selectedSetupComponents: string.Join(",", setupComponents),
                    setupMode: userInput.SetupMode,
                    architecture: _architectureHelper.GetArchitecture(),
                    terminalServerMode: terminalServerDetection.GetTerminalServerMode(),
                    new MachineInfoHelper(),
                    new Kernel32());

                var installCheckHelper = new InstallCheckHelper(serverRuntimeProperties, new WebRequestSender(), 9);
                installCheckHelper.RunInstallCheck(installCheckProperties);

                // The install id is written whenever the edition flag is set, but the campaign is
                // written only when it is also non-blank.
                if (_editionProperties.WriteCampaignKeysToRegistry)
                {
                    if (!string.IsNullOrWhiteSpace(_editionProperties.Campaign))
                        _pdfCreatorRegistryHelper.WriteCampaign(_editionProperties.Campaign);

                    _pdfCreatorRegistryHelper.WriteUuid(_installProperties.InstallId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only three exit reasons get a specific value; every other reason, including failures and
        /// Success, is reported as Normal.
        /// </summary>
        private InstallCheckHelper.ExitReason GetExitReason(SetupStatus setupStatus)
        {
            if (setupStatus.ExitReason == ExitReason.TerminalServerEditionIsRequired)
                return InstallCheckHelper.ExitReason.TerminalServerModeNeedsToBeApplied;

            if (setupStatus.ExitReason == ExitReason.EditionNotValidForMultiSession)
                return InstallCheckHelper.ExitReason.NotCompatibileForMultiSession;

            if (setupStatus.ExitReason == ExitReason.InCompatibleProgramInstalled)
                return InstallCheckHelper.ExitReason.CheckCompatibilityProblems;

            return InstallCheckHelper.ExitReason.Normal;
        }

        /// <summary>
        /// Result decides first; for any other result, IsCompleted separates a finished run with an
        /// unknown failure from one that never completed.
        /// </summary>
        private InstallCheckHelper.ExitStatus GetExitStatus(SetupStatus status)
        {
            switch (status.Result)
            {
                case SetupResult.SuccessWithProblems:
                    return InstallCheckHelper.ExitStatus.Recoverable;
                case SetupResult.Success:
                    return InstallCheckHelper.ExitStatus.NoProblems;
            }

            if (status.IsCompleted)
                return InstallCheckHelper.ExitStatus.UnknownFailure;

            return InstallCheckHelper.ExitStatus.UnKnown;
        }

        /// <summary>
        /// Maps each selected component flag to its feature name; no selection gives an empty list.
        /// </summary>
        private IList<string> GetSetupComponents(UserInput userInput)
        {
            var setupComponents = new List<string>();
            if (userInput.PdfArchitectIsSelected) setupComponents.Add(ProjectConstants.FeatureConstants.PdfArchitect.Name);
            if (userInput.HotFolderIsSelected) setupComponents.Add(ProjectConstants.FeatureConstants.HotFolder.Name);
            if (userInput.Images2PdfIsSelected) setupComponents.Add(ProjectConstants.FeatureConstants.Images2PDF.Name);
            return setupComponents;
        }
    }
}
