/*
 * Runs setup from start to end. It starts logging, captures install-check data and initializes the
 * setup runner. It then builds user input from defaults and the command line, restricts it, and
 * checks the launch conditions. Next it installs through the main window or without UI. Logs are
 * copied and the install check is sent whatever the outcome, then the exit reason is returned.
 */
using System.Collections.Generic;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.LaunchConditions;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI
{
    public class SetupWorkflow
    {
        private readonly IEnumerable<ILaunchCondition> _launchConditions;
        private readonly ISetupRunner _setupRunner;
        private readonly IUserInputHelper _userInputHelper;
        private readonly IInstallCheckRunner _installCheckRunner;
        private readonly ICommandLineHelper _commandLineHelper;
        private readonly IMainWindowLauncher _mainWindowLauncher;
        private readonly IVerySilentInstaller _verySilentInstaller;
        private readonly ILoggingHelper _loggingHelper;

        public SetupWorkflow(IEnumerable<ILaunchCondition> launchConditions,
            ISetupRunner setupRunner,
            IUserInputHelper userInputHelper,
            IInstallCheckRunner installCheckRunner,
            ICommandLineHelper commandLineHelper,
            IMainWindowLauncher mainWindowLauncher,
            IVerySilentInstaller verySilentInstaller, ILoggingHelper loggingHelper)
        {
            _launchConditions = launchConditions;
            _setupRunner = setupRunner;
            _userInputHelper = userInputHelper;
            _installCheckRunner = installCheckRunner;
            _commandLineHelper = commandLineHelper;
            _mainWindowLauncher = mainWindowLauncher;
            _verySilentInstaller = verySilentInstaller;
            _loggingHelper = loggingHelper;
        }

        public ExitReason Run(string[] commandLineArgs)
        {
            _loggingHelper.InitLogging();
            // This must come before any setup work because it records the start time that the
            // install check later reports.
            _installCheckRunner.InitializeInstallCheckData();
            _setupRunner.InitSetup();
            var userInput = _userInputHelper.GenerateDefaultUserInput();

            // The command line is applied before ApplyRestrictions, so restrictions act on the
            // values the user passed.
            _commandLineHelper.Evaluate(userInput, commandLineArgs);

            _userInputHelper.ApplyRestrictions(userInput);

            // Silent and VerySilent both count as non-interactive and take the windowless install
            // path.
            var isInteractive = userInput.SetupMode == SetupMode.Interactive;

            var exitReason = CheckLaunchConditions(isInteractive);
            if (exitReason.IsSuccess())
            {
                if (isInteractive)
                {
                    exitReason = _mainWindowLauncher.LaunchMainWindow(userInput);
                }
                else
                {
                    // The async install is awaited synchronously here, blocking the calling thread
                    // until it finishes.
                    exitReason = _verySilentInstaller.Run(userInput).GetAwaiter().GetResult();
                }
            }

            // Logs are copied and the install check runs even when a launch condition failed and
            // nothing was installed.
            var installLogFile = _setupRunner.LogFile;
            _loggingHelper.CopyLogFilesToFolder(userInput, exitReason, installLogFile);
            _installCheckRunner.Run(userInput);

            return exitReason;
        }

        private ExitReason CheckLaunchConditions(bool isInteractive)
        {
            // Conditions run in sequence order, and the first failing one decides the exit reason
            // without checking the rest; an empty sequence gives Success.
            foreach (var launchCondition in _launchConditions)
            {
                var exitReason = launchCondition.CheckCondition(isInteractive);

                if (!exitReason.IsSuccess())
                    return exitReason;
            }

            return ExitReason.Success;
        }
    }
}
