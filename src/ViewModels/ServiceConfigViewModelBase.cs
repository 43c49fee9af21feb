/*
 * Shared logic for the service account configuration step. The user either keeps the system
 * account or enters or picks a user name and password, which go straight into the workflow's
 * UserInput. ExecuteWorkflowStep returns a task that completes only when ApplyCommand accepts the
 * choice. A named account is first checked through the logon helper; a failed check shows an error
 * and leaves the step waiting for another attempt. The step is skipped when the setup is an
 * update.
 */
using NLog;
using taldario.Obsidian;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using taldario.PDFCreator.Setup.GUI.Translations;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public abstract class ServiceConfigViewModelBase<T> : TranslatableViewModelBase<T>, IWorkflowViewModel where T : ServiceConfigViewTranslation, new()
    {
        private readonly IDirectoryObjectPicker _directoryObjectPicker;
        private readonly IInteractionRequest _interactionRequest;
        private readonly IServiceLogonCheckHelper _serviceLogonCheckHelper;
        private readonly ISetupStatusProvider _setupStatusProvider;
        private bool _useSystemAccount;

        public ICommand SetUserCommand { get; }

        public ExclusiveAsyncCommand ApplyCommand { get; }

        public bool UseSystemAccount
        {
            get => _useSystemAccount;
            set
            {
                _useSystemAccount = value;
                RaisePropertyChanged(nameof(UseSystemAccount));
            }
        }

        /// <summary>
        /// False unless a subclass sets it; the server variant sets it in its constructor.
        /// </summary>
        public bool ShowPDFCreatorServerUserRequirements { get; protected set; }

        /// <summary>
        /// Reads and writes go to the current _userInput, which is a private empty instance until
        /// ExecuteWorkflowStep replaces it with the workflow's input.
        /// </summary>
        public string Username
        {
            get => _userInput.ServiceUsername;
            set
            {
                _userInput.ServiceUsername = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get => _userInput.ServicePassword;
            set
            {
                _userInput.ServicePassword = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private UserInput _userInput = new UserInput();
        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

        internal static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Lock _commandLock = new Lock();

        public ServiceConfigViewModelBase(
            ITranslationUpdater translationUpdater,
            IDirectoryObjectPicker directoryObjectPicker,
            IInteractionRequest interactionRequest,
            IServiceLogonCheckHelper serviceLogonCheckHelper,
            ISetupStatusProvider setupStatusProvider)
            : base(translationUpdater)
        {
            _directoryObjectPicker = directoryObjectPicker;
            _interactionRequest = interactionRequest;

            SetUserCommand = new DelegateCommand(SelectUser);
            ApplyCommand = new ExclusiveAsyncCommand(StartInstallOrUpdate, _commandLock);
            _serviceLogonCheckHelper = serviceLogonCheckHelper;
            _setupStatusProvider = setupStatusProvider;
        }

        private async Task StartInstallOrUpdate(object obj)
        {
            // Choosing the system account blanks any credentials typed earlier, so none are
            // carried into the user input.
            if (UseSystemAccount)
            {
                _userInput.ServiceUsername = "";
                _userInput.ServicePassword = "";
            }
            else
            {
                // A failed check returns without completing the task, so the step keeps waiting
                // and the user can correct the account and apply again.
                if (!await UserCanRunServices())
                    return;
            }

            _taskCompletionSource.SetResult(null);
        }

        private async Task<bool> UserCanRunServices()
        {
            // The logon check runs first, even for a blank name, and the reason is worked out only
            // when it fails.
            if(_serviceLogonCheckHelper.CanLogon(Username, Password))
            {
                return true;
            }

            string message = "";

            // A blank name gets the select-user message without consulting the Win32 error.
            if (string.IsNullOrWhiteSpace(Username))
                message = Translation.PleaseSelectUser;
            else
            {
                // Otherwise the last Win32 error picks the text: 1326 gives the logon-failed
                // message, 1385 the no-service-user message, and any other code is passed into the
                // generic unknown-error text.
                int err = _serviceLogonCheckHelper.GetLastWin32Error();
                switch(err)
                {
                    case 1326:
                        message = Translation.LogonFailedMessage;
                        break;
                    case 1385:
                        message = Translation.NoServiceUserErrorMessage;
                        break;
                    default:
                        message = Translation.UnknownError(err);
                        break;
                }
            }

            var interaction = new MessageInteraction(message, MessageOptions.OK, MessageIcon.Error);
            await _interactionRequest.RaiseAsync(interaction);

            return false;
        }

        private void SelectUser(object obj)
        {
            var result = _directoryObjectPicker.InvokePickUser();

            // If the picker reports no success, the current user name is kept.
            if (!result.Success)
                return;

            Username = result.Name;
        }

        public event EventHandler ClosingRequest;

        public bool IsStepRequired(UserInput userInput)
        {
            // Shown only when the status does not mark the setup as an update.
            return !_setupStatusProvider.Status.IsUpdate;
        }

        public Task ExecuteWorkflowStep(UserInput userInput)
        {
            _userInput = userInput;
            // The returned task stays pending until StartInstallOrUpdate completes it after a
            // successful apply.
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Reports CloseWithWarning, the mode in which the main window asks Yes or No before
        /// closing.
        /// </summary>
        public CloseButtonAction CloseButton() => CloseButtonAction.CloseWithWarning;
    }
}
