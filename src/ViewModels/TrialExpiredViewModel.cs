/*
 * Shows a trial-expired page as a workflow step, required only when the helper reports that the
 * edition's trial expiry date has passed. ExecuteWorkflowStep fills in the expiry text and returns
 * a pending task. The page ends through ClosingRequest, raised either by the close command or
 * after the contact command has composed and sent a mail. That mail lists product, edition,
 * product ID and expiry date.
 */
using NLog;
using taldario.Obsidian;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Translatable;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class TrialExpiredViewModel : TranslatableViewModelBase<TrialExpiredViewTranslation>, IWorkflowViewModel
    {
        private readonly IEditionProperties _editionProperties;
        private readonly ITrialExpirationHelper _trialExpirationHelper;
        private readonly IEmailHelper _mailHelper;
        public event EventHandler ClosingRequest;
        private Logger Logger => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returned by ExecuteWorkflowStep; nothing in this class completes it, so the step ends
        /// through ClosingRequest.
        /// </summary>
        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

        public TrialExpiredViewModel(ITranslationUpdater translationUpdater, 
            IEditionProperties editionProperties, 
            ITrialExpirationHelper trialExpirationHelper,
            IEmailHelper mailHelper) : base(translationUpdater)
        {
            _editionProperties = editionProperties;
            _trialExpirationHelper = trialExpirationHelper;
            _mailHelper = mailHelper;

            CloseCommand = new DelegateCommand(o => { ClosingRequest?.Invoke(this, EventArgs.Empty); });
            ContactUsCommand = new DelegateCommand(ContactUsExecute);
        }

        private void ContactUsExecute(object obj)
        {
            // A fixed bracketed prefix comes before the translated subject.
            var mailSubject = "[Trial Expired] " + Translation.CustomerSetupTrialExpired;

            var mailBuilder = new StringBuilder(Translation.HelloTaldario);
            // The first call ends the greeting line, and the next four leave blank lines before
            // the product details.
            mailBuilder.AppendLine().AppendLine().AppendLine().AppendLine().AppendLine();
            mailBuilder.AppendLine(_editionProperties.ProductName + " " + _editionProperties.EditionName + " " + _editionProperties.CustomText);
            mailBuilder.AppendLine($"{Translation.ProductIdLabel} {_editionProperties.InstallCheckProductID}");            
            mailBuilder.AppendLine(Translation.ExpirationDateLabel + " " + _editionProperties.TrialExpireDate);
            mailBuilder.AppendLine();
            var mailBody = mailBuilder.ToString();
            // Hands the message to the mail helper, then closes the page.
            _mailHelper.SendMail("licensing@vendor.example", mailSubject, mailBody);

            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }
        
        public ICommand CloseCommand { get; private set; }
        public ICommand ContactUsCommand { get; private set; }
        
        public bool IsStepRequired(UserInput userInput)
        {
            // The step is included only when the helper reports the edition's expiry date as
            // passed.
            return _trialExpirationHelper.HasTrialExpired(_editionProperties.TrialExpireDate);
        }

        public string TrialExpiredOn { get; private set; }

        public Task ExecuteWorkflowStep(UserInput userInput)
        { 
            // Built here rather than in the constructor, so it uses the translation current when
            // the step runs.
            TrialExpiredOn = Translation.YourTrialExpiredOn + " " + _editionProperties.TrialExpireDate;
            RaisePropertyChanged(nameof(TrialExpiredOn));

            return _taskCompletionSource.Task;

        }

        /// <summary>
        /// Closing this page needs no confirmation.
        /// </summary>
        public CloseButtonAction CloseButton() => CloseButtonAction.CloseWithoutWarning;
    }
}
