/*
 * Offline license activation step. The license key the user types is normalized into the
 * workflow's UserInput, and from it the view gets either an activation string or a syntax error
 * text. The answer from the license server is validated into an activation option and a
 * LicenseStatus. Continue warns if the status is invalid; otherwise it saves the activation and
 * then completes the step's task. ExecuteWorkflowStep must run before the key or answer is set,
 * because it creates the offline activator and swaps in the real UserInput.
 */
using taldario.LicenseValidator.Interface;
using taldario.LicenseValidator.Interface.Data;
using taldario.LicenseValidator.Interface.Tools;
using taldario.Obsidian;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Threading.Tasks;
using Optional;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class OfflineActivationViewModel : TranslatableViewModelBase<OfflineActivationViewTranslation>, IWorkflowViewModel
    {
        private readonly IInteractionRequest _interactionRequest;
        private readonly ILicenseCheckerBuilder _licenseCheckerBuilder;
        private readonly ILicenseStatusHelper _licenseStatusHelper;
        private readonly Lock _commandLock = new Lock();
        /// <summary>
        /// Null until ExecuteWorkflowStep; OfflineActivationString and LicenseServerAnswer both
        /// need it.
        /// </summary>
        private IOfflineActivator _offlineActivator;

        public IUrlOpenCommand UrlOpenCommand { get; }

        public ExclusiveAsyncCommand ContinueButtonCommand { get; }

        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();
        /// <summary>
        /// The placeholder from the constructor lets LicenseKey be read before the step starts. It
        /// is then replaced by the workflow's object, so edits write straight into it.
        /// </summary>
        private UserInput _userInput;

        public string LicenseKey
        {
            get => _userInput.LicenseKey;
            set
            {
                // Stored already normalized, so the getter and everything built from it see the
                // normalized form.
                _userInput.LicenseKey = LicenseKeySyntaxChecker.NormalizeLicenseKey(value);
                RaisePropertyChanged("LicenseKey");
                // The activation string is derived from the key, so it has to be re-announced with
                // each key change.
                RaisePropertyChanged("OfflineActivationString");
            }
        }

        public string OfflineActivationString
        {
            get
            {
                // Validated on every read; a valid key is trimmed and passed to the activator, an
                // invalid one yields the translated syntax message in place of the string.
                if (LicenseKeySyntaxChecker.ValidateLicenseKey(LicenseKey) == ValidationResult.Valid)
                {
                    return _offlineActivator.BuildOfflineActivationString(LicenseKey.Trim());
                }
                else
                {
                    return Translation.InvalidLicenseKeySyntax;
                }
            }
        }

        public LicenseStatus LicenseStatus
        {
            get => _licenseStatus;
            private set
            {
                _licenseStatus = value;
                RaisePropertyChanged(nameof(LicenseStatus));
            }
        }

        public ILicenseKeySyntaxChecker LicenseKeySyntaxChecker { get; }

        /// <summary>
        /// Holds either an activation or a LicenseError from the last non-empty answer; kept so
        /// Continue can save it later.
        /// </summary>
        private Option<Activation, LicenseError> _activation;
        private LicenseStatus _licenseStatus;

        public string LicenseServerAnswer
        {
            set
            {
                // An empty or whitespace answer only sets an invalid status with its own message;
                // _activation keeps its previous value, but Continue will not save while the
                // status is invalid.
                if (string.IsNullOrWhiteSpace(value))
                {
                    LicenseStatus = new LicenseStatus(false, Translation.LicenseServerAnswerIsEmpty, ActivationMethod.Offline, null);
                    return;
                }

                _activation = _offlineActivator.ValidateOfflineActivationString(value);
                // The helper turns the option into a status, with texts taken from this view's
                // translation.
                LicenseStatus = _licenseStatusHelper.DetermineLicenseStatus(_activation, Translation);
            }
        }

        public OfflineActivationViewModel(ITranslationUpdater translationUpdater, ILicenseCheckerBuilder licenseCheckerBuilder, ILicenseStatusHelper licenseStatusHelper, IInteractionRequest interactionRequest, IUrlOpenCommand urlOpenCommand, ILicenseKeySyntaxChecker licenseKeySyntaxChecker) : base(translationUpdater)
        {
            UrlOpenCommand = urlOpenCommand;
            _licenseCheckerBuilder = licenseCheckerBuilder;
            _licenseStatusHelper = licenseStatusHelper;
            _interactionRequest = interactionRequest;
            LicenseKeySyntaxChecker = licenseKeySyntaxChecker;
            _userInput = new UserInput();

            // Starts invalid with an empty message, so pressing Continue before entering an answer
            // shows a warning with no text.
            _licenseStatus = new LicenseStatus(false, "", ActivationMethod.Offline, null);
            ContinueButtonCommand = new ExclusiveAsyncCommand(ContinueExecute, _commandLock);
        }

        public event EventHandler ClosingRequest;

        public bool IsStepRequired(UserInput userInput)
        {
            // The step appears only when offline activation was enabled in the user input.
            return userInput.OfflineActivationIsEnabled;
        }

        public Task ExecuteWorkflowStep(UserInput userInput)
        {
            _offlineActivator = _licenseCheckerBuilder.GetOfflineActivator();
            _userInput = userInput;
            // Reassigning through the setter normalizes the incoming key again and notifies both
            // bound properties.
            LicenseKey = _userInput.LicenseKey;
            return _taskCompletionSource.Task;
        }

        public CloseButtonAction CloseButton()
        {
            return CloseButtonAction.CloseWithWarning;
        }

        private async Task ContinueExecute(object o)
        {
            // Set before the validity check, so even a rejected attempt leaves the flag true on
            // the shared UserInput.
            _userInput.UsesOfflineActivation = true;

            // An invalid status only shows a warning dialog; the step stays open for another try.
            if (!LicenseStatus.LicenseIsValid)
            {
                var validationMessage = new MessageInteraction(LicenseStatus.StatusString, MessageOptions.OK,
                    MessageIcon.Warning);
                await _interactionRequest.RaiseAsync(validationMessage);
                return;
            }

            // A failed save keeps the step open so the user can retry after the message.
            if (!await SaveActivationElseNotifyUser())
                return;

            // Completing the task lets the workflow move past this step.
            _taskCompletionSource.SetResult(null);
        }

        private async Task<bool> SaveActivationElseNotifyUser()
        {
            try
            {
                // MatchSome saves only when the option holds an activation; if it holds an error,
                // nothing is saved and the method still returns true.
                _activation.MatchSome(a => _offlineActivator.SaveActivation(a));
            }
            catch (Exception ex)
            {
                // Shows the retry text, a blank line, then the exception message.
                var saveMsg = new MessageInteraction(
                    Translation.RetrySavingActivation + Environment.NewLine + Environment.NewLine + ex.Message,
                    MessageOptions.OK, MessageIcon.Error);
                await _interactionRequest.RaiseAsync(saveMsg);

                return false;
            }

            return true;
        }
    }
}
