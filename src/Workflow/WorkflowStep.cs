using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using taldario.PDFCreator.Setup.GUI.ViewModels;

namespace taldario.PDFCreator.Setup.GUI.Workflow
{
    /// <summary>
    /// One screen of the wizard: a view model and the view that shows it. The view is created on first use
    /// (MainWindowViewModel.Run reads WindowContent on the UI thread) with the view model as DataContext.
    /// </summary>
    public class WorkflowStep<TView> : IErrorStep where TView : UserControl, new()
    {
        private readonly IWorkflowViewModel _viewModel;
        private readonly Lazy<TView> _view;

        public WorkflowStep(WorkflowStep stepId, IWorkflowViewModel viewModel)
        {
            StepId = stepId;
            _viewModel = viewModel;
            _view = new Lazy<TView>(() => new TView { DataContext = viewModel });
        }

        public WorkflowStep StepId { get; }

        public UserControl WindowContent => _view.Value;

        public CloseButtonAction CloseButtonAction => _viewModel.CloseButton();

        public event EventHandler ClosingRequest
        {
            add => _viewModel.ClosingRequest += value;
            remove => _viewModel.ClosingRequest -= value;
        }

        public bool IsStepRequired(UserInput userInput) => _viewModel.IsStepRequired(userInput);

        public Task ExecuteStep(UserInput userInput) => _viewModel.ExecuteWorkflowStep(userInput);

        /// <summary>
        /// Only the error screen can show an exception; any other step has nothing to show.
        /// </summary>
        public Task ShowError(Exception exception)
        {
            return _viewModel is ErrorViewModel errorViewModel ? errorViewModel.ShowError(exception) : Task.CompletedTask;
        }
    }
}
