/*
 * Installation progress step. ExecuteWorkflowStep connects the setup runner's action and
 * percentage events to the bound CurrentActionName and Progress properties. It then starts the
 * install and completes only when both the install and MinimumDisplayTimeTask have finished. When
 * the runner returns, its exit code, exit reason and result are copied into the shared setup
 * status and the bar is set to 100 percent.
 */
using taldario.Obsidian;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Threading.Tasks;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class ProgressViewModel : TranslatableViewModelBase<ProgressViewTranslation>, IWorkflowViewModel
    {
        private UserInput _userInput;
        private readonly ISetupRunner _setupRunner;
        private readonly ISetupStatusProvider _setupStatusProvider;
        private int _progress;

        public virtual bool ShowAdPanel { get; set; } = false;
        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

        /// <summary>
        /// Already completed here, so by default the install alone decides how long the step lasts;
        /// because it is virtual, a subclass can supply a longer minimum.
        /// </summary>
        public virtual Task MinimumDisplayTimeTask { get; } = Task.CompletedTask;

        public bool IsRunning { get; private set; } = true;

        private string _currentActionName = "";

        public ProgressViewModel(
            ITranslationUpdater translationUpdater,
            ISetupRunner setupRunner,
            ISetupStatusProvider setupStatusProvider) : base(translationUpdater)
        {
            _setupRunner = setupRunner;
            _setupStatusProvider = setupStatusProvider;
        }

        public string CurrentActionName
        {
            get => _currentActionName;

            set => SetProperty(ref _currentActionName, value);
        }

        public int Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public event EventHandler ClosingRequest;

        public bool IsStepRequired(UserInput userInput)
        {
            return true;
        }

        public virtual async Task ExecuteWorkflowStep(UserInput userInput)
        {
            _userInput = userInput;

            _setupRunner.CurrentActionChanged += (sender, action) =>
            {
                CurrentActionName = action;
            };
            _setupRunner.ProgressPercentageChanged += (sender, progress) =>
            {
                // A zero total would divide by zero, so such reports are dropped.
                if (progress.Total == 0)
                    return;

                // Integer percentage: 3 of 8 gives 300 / 8 = 37. The bar only moves forward, so a
                // later, lower report is ignored.
                var currentProgress = progress.Current * 100 / progress.Total;
                if (currentProgress > Progress)
                    Progress = currentProgress;
            };

            var setupTask = RunInstall();

            await Task.WhenAll(setupTask, MinimumDisplayTimeTask);
        }

        /// <summary>
        /// The progress step offers no close button.
        /// </summary>
        public CloseButtonAction CloseButton() => CloseButtonAction.Hidden;

        private async Task RunInstall()
        {
            var status = _setupStatusProvider.Status;
            // Set to Unknown first, so if the runner throws, the status reads Unknown rather than
            // any earlier value.
            status.ExitReason = ExitReason.Unknown;

            var installResult = await _setupRunner.RunInstall(_userInput);
            status.MsiExitCode = installResult.ExitCode;
            status.ExitReason = installResult.ExitReason;
            status.Result = installResult.SetupResult;

            // Marked complete only after every result field has been written.
            status.IsCompleted = true;

            Progress = 100;
            CurrentActionName = Translation.PleaseWait;

            _taskCompletionSource.SetResult(null);
        }
    }
}
