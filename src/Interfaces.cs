/*
 * Contracts for reading the command line into UserInput, opening the wizard window and reaching
 * the shared SetupStatus.
 */
using taldario.PDFCreator.Setup.GUI.Workflow;

namespace taldario.PDFCreator.Setup.GUI
{
    public interface ICommandLineHelper
    {
        void Evaluate(UserInput userInput, string[] args);
    }

    public interface IMainWindowLauncher
    {
        ExitReason LaunchMainWindow(UserInput userInput);
    }

    public interface ISetupStatusProvider
    {
        SetupStatus Status { get; }
    }
}
