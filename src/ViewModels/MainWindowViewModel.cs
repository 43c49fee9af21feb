/*
 * Drives the setup window. Run walks the injected workflow steps in order and skips any whose
 * IsStepRequired rejects the user input. For each remaining step it records the step id in the
 * shared setup status, shows the step's WindowContent, applies its close-button mode and awaits
 * ExecuteStep before moving on. Any exception from a step ends the walk and switches the window to
 * the error step. The close button follows the current step's CloseButtonAction, and the window is
 * closed by raising ClosingRequest for the view to act on, not here.
 */
using NLog;
using taldario.Obsidian;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class MainWindowViewModel : TranslatableViewModelBase<MainWindowTranslation>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ICurrentVersionHelper _versionHelper;
        private readonly ISetupStatusProvider _setupStatusProvider;
        private readonly IErrorStep _errorStep;
        /// <summary>
        /// Copied once with ToList, so Run iterates a fixed list in the order the steps were
        /// supplied.
        /// </summary>
        private readonly IList<IWorkflowStep> _steps;
        private UserControl _windowContent;
        /// <summary>
        /// Holds the current step's close mode; always written through the CloseButtonAction
        /// property so that bound views are notified.
        /// </summary>
        private CloseButtonAction _closeButtonAction;

        public IInteractionRequest InteractionRequest { get; }
        public IEditionProperties EditionProperties { get; }

        public MainWindowViewModel(
            ITranslationUpdater translationUpdater,
            ICurrentVersionHelper versionHelper,
            IEnumerable<IWorkflowStep> workflowSteps,
            IInteractionRequest interactionRequest,
            ISetupStatusProvider setupStatusProvider,
            IErrorStep errorStep,
            IEditionProperties editionProperties,
            IUrlOpenCommand urlOpenCommand) : base(translationUpdater)
        {
            _versionHelper = versionHelper;
            _setupStatusProvider = setupStatusProvider;
            _errorStep = errorStep;
            _steps = workflowSteps.ToList();
            InteractionRequest = interactionRequest;
            EditionProperties = editionProperties;
            UrlOpenCommand = urlOpenCommand;

            CloseWindowCommand = new AsyncCommand(CloseWindowExecute);
        }

        /// <summary>
        /// Recomputed on every read by joining the product name, the edition name and the
        /// three-digit version with single spaces.
        /// </summary>
        public string SetupVersion => "PDFCreator " + EditionProperties.EditionName + " " + _versionHelper.FormatWithThreeDigits();

        public ICommand UrlOpenCommand { get; }

        /// <summary>
        /// Read live from the shared status, so it reflects whatever the steps have recorded so
        /// far.
        /// </summary>
        public ExitReason ExitReason => _setupStatusProvider.Status.ExitReason;

        public UserControl WindowContent
        {
            get => _windowContent;
            set
            {
                _windowContent = value;
                RaisePropertyChanged(nameof(WindowContent));
            }
        }

        public event EventHandler ClosingRequest;

        public AsyncCommand CloseWindowCommand { get; }

        public bool ShowCloseButton
        {
            // Derived value: the button shows for every mode except Hidden, which is why the
            // CloseButtonAction setter raises change notification under this name.
            get => CloseButtonAction != CloseButtonAction.Hidden;
        }

        private CloseButtonAction CloseButtonAction
        {
            get => _closeButtonAction;
            set
            {
                _closeButtonAction = value;
                // ShowCloseButton has no setter of its own, so its change must be announced here;
                // the command is also told to requery whether it can run.
                RaisePropertyChanged(nameof(ShowCloseButton));
                CloseWindowCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task CloseWindowExecute(object o)
        {
            // In CloseWithWarning mode the window closes only if the user answers Yes, and any
            // other answer leaves it open; every other mode closes at once.
            if (CloseButtonAction == CloseButtonAction.CloseWithWarning)
            {
                var interaction = new MessageInteraction(Translation.CloseAndCancel, MessageOptions.YesNo, MessageIcon.Question);
                interaction = await InteractionRequest.RaiseAsync(interaction);
                if (interaction.Response == MessageResponse.Yes)
                {
                    Logger.Info("Setup window was closed after user query");
                    ClosingRequest.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                Logger.Info("Setup window was closed");
                // This branch passes the command parameter as the sender, while the confirmed
                // branch passes this view model.
                ClosingRequest.Invoke(o, EventArgs.Empty);
            }
        }

        public async Task Run(UserInput userInput)
        {
            try
            {
                Logger.Info("Starting PDFCreator " + _versionHelper.FormatWithThreeDigits() + " setup");
                foreach (var step in _steps)
                {
                    // A step not needed for this input is skipped without touching the window or
                    // the status.
                    if (!step.IsStepRequired(userInput))
                        continue;

                    // Recorded before the step runs, so the status names the step that was
                    // executing if ExecuteStep throws.
                    _setupStatusProvider.Status.CurrentStep = step.StepId;
                    // Adds the handlers subscribed to ClosingRequest at this moment to the step's
                    // own event, so the step can close the window through the same listeners.
                    step.ClosingRequest += ClosingRequest;
                    WindowContent = step.WindowContent;
                    CloseButtonAction = step.CloseButtonAction;
                    Logger.Info("Executing step: " + step.StepId);
                    // Awaited so that steps run strictly one after another, and the next step's
                    // content appears only after this one completes.
                    await step.ExecuteStep(userInput);
                }
            }
            catch (Exception ex)
            {
                // An exception from any step lands here and abandons the remaining steps; the
                // error step's content and close mode replace the current ones before the error is
                // shown.
                WindowContent = _errorStep.WindowContent;
                CloseButtonAction = _errorStep.CloseButtonAction;

                // Only the exception message is logged, not the stack trace.
                Logger.Error("There was an exception while trying to execute the setup:" + Environment.NewLine + ex.Message);
                await _errorStep.ShowError(ex);
            }
        }
    }
}
