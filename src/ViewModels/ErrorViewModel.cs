/*
 * Shown when setup did not succeed. It picks a message from the setup status: a dedicated text for
 * a failed MSI uninstall, or a formatted text with the MSI exit code. It exposes the runner's log
 * file and a close command. ExecuteWorkflowStep and ShowError return the task of one
 * TaskCompletionSource that nothing here completes, so the step stays open until the view handles
 * ClosingRequest.
 */
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Translations;
using taldario.Obsidian;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using taldario.PDFCreator.Setup.GUI.Installer;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class ErrorViewModel : TranslatableViewModelBase<ErrorViewTranslation>, IWorkflowViewModel
    {
        private readonly ISetupStatusProvider _setupStatusProvider;
        private readonly ISetupRunner _setupRunner;

        public string ErrorMessage
        {
            // SetProperty stores the value and raises the change notification for bindings.
            get => _errorMessage; set => SetProperty(ref _errorMessage, value);
        }

        public ICommand UrlOpenCommand { get; }

        public Visibility ShowSetupLogVisibility { get; private set; }

        public string LogFile
        {
            get => _logFile;
            set => SetProperty(ref _logFile, value);
        }

        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();
        private string _errorMessage;
        private string _logFile;

        public ErrorViewModel(ITranslationUpdater translationUpdater ,ISetupStatusProvider setupStatusProvider,  ISetupRunner setupRunner, IUrlOpenCommand urlOpenCommand) : base(translationUpdater)
        {
            _setupStatusProvider = setupStatusProvider;
            _setupRunner = setupRunner;
            UrlOpenCommand = urlOpenCommand;

            // The command only raises ClosingRequest; whoever subscribes decides how the window
            // closes.
            CloseCommand = new DelegateCommand(o =>
             {
                 ClosingRequest?.Invoke(this, EventArgs.Empty);
             });
        }

        public event EventHandler ClosingRequest;

        public ICommand CloseCommand { get; }

        public bool IsStepRequired(UserInput userInput)
        {
            // Exact inverse of FinalViewModel.IsStepRequired, so for a given status exactly one of
            // the two end steps is required.
            return !_setupStatusProvider.Status.InstalledSuccessfully();
        }

        public Task ExecuteWorkflowStep(UserInput userInput)
        {
            // Read when the step runs rather than in the constructor, so the view gets the
            // runner's log path as it is at that point.
            LogFile = _setupRunner.LogFile;

            if (_setupStatusProvider.Status.ExitReason == ExitReason.MsiUninstallFailed)
            {
                ErrorMessage = Translation.FailedToUninstallCurrentVersion;
                // Hidden only for an uninstall failure; in every other case the property keeps its
                // default, Visibility.Visible.
                ShowSetupLogVisibility = Visibility.Collapsed;
                // The auto property raises nothing on its own, so the notification is sent by
                // hand.
                RaisePropertyChanged("ShowSetupLogVisibility");
            }
            else
            {
                ErrorMessage = Translation.FormatErrorDuringSetup(_setupStatusProvider.Status.MsiExitCode);
            }

            return _taskCompletionSource.Task;
        }

        public Task ShowError(Exception exception)
        {
            LogFile = _setupRunner.LogFile;
            // Exception.ToString includes the type, message and stack trace, and all of it is
            // shown. The log link visibility is left unchanged on this path.
            ErrorMessage = exception.ToString();
            return _taskCompletionSource.Task;
        }

        public CloseButtonAction CloseButton()
        {
            return CloseButtonAction.CloseWithoutWarning;
        }
    }
}
