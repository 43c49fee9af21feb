using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Workflow
{
    public enum CloseButtonAction
    {
        CloseWithWarning,
        CloseWithoutWarning,
        Hidden
    }

    /// <summary>
    /// Cast to int for the statistics report (last completed step), so the order is fixed.
    /// </summary>
    public enum WorkflowStep
    {
        TrialExpired,
        CheckForRunningApps,
        Start,
        OfflineActivation,
        ServiceConfig,
        Progress,
        Final,
        Error
    }

    public interface IWorkflowViewModel
    {
        event EventHandler ClosingRequest;
        bool IsStepRequired(UserInput userInput);
        Task ExecuteWorkflowStep(UserInput userInput);
        CloseButtonAction CloseButton();
    }

    /// <summary>
    /// One screen of the wizard: a view together with its workflow view model.
    /// </summary>
    public interface IWorkflowStep
    {
        WorkflowStep StepId { get; }
        bool IsStepRequired(UserInput userInput);
        event EventHandler ClosingRequest;
        UserControl WindowContent { get; }
        CloseButtonAction CloseButtonAction { get; }
        Task ExecuteStep(UserInput userInput);
    }

    public interface IErrorStep : IWorkflowStep
    {
        Task ShowError(Exception exception);
    }
}
