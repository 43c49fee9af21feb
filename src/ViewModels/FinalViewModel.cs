/*
 * Success step at the end of setup. It offers three actions: start the installed application
 * without elevation, open a help file chosen by language, and open a priority support page built
 * from the edition key, the normalized version and the license key. ExecuteWorkflowStep stores the
 * UserInput the commands read, so they depend on it having run first. It returns a task that
 * completes only when the user starts the application. The two display texts include the edition
 * name and are re-announced whenever the translation changes.
 */
using NLog;
using taldario.Obsidian;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using taldario.PDFCreator.Setup.GUI.Installer;
using SystemInterface.IO;
using Logger = NLog.Logger;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class FinalViewModel : TranslatableViewModelBase<FinalViewTranslation>, IWorkflowViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Protected so the banner subclass can set it too; null until ExecuteWorkflowStep runs.
        /// </summary>
        protected UserInput UserInput;
        private readonly ICurrentVersionHelper _versionHelper;
        private readonly IEditionProperties _editionProperties;
        private ISetupStatusProvider _setupStatusProvider;
        private readonly IProcessStarter _processStarter;
        /// <summary>
        /// Overridden to true by the subclass that shows a banner.
        /// </summary>
        public virtual bool ShowBanner => false;

        /// <summary>
        /// One-shot completion for this step, set only by StartPDFCreatorExecute.
        /// </summary>
        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

        public FinalViewModel(ITranslationUpdater translationUpdater, IUrlOpenCommand urlOpenCommand,
            ICurrentVersionHelper versionHelper, IEditionProperties editionProperties, ISetupStatusProvider setupStatusProvider, IProcessStarter processStarter) : base(translationUpdater)
        {
            _setupStatusProvider = setupStatusProvider;
            _processStarter = processStarter;
            _versionHelper = versionHelper;
            _editionProperties = editionProperties;
            UrlOpenCommand = urlOpenCommand;

            StartPDFCreatorCommand = new DelegateCommand(StartPDFCreatorExecute);
            OpenUserGuideCommand = new DelegateCommand(OpenUserGuideExecute);
            PrioritySupportCommand = new DelegateCommand(PrioritySupportExecute, PrioritySupportCanExecute);

            // Both texts are computed on every read with no backing field, so a language switch
            // has to announce them explicitly.
            translationUpdater.TranslationChanged += (sender, args) =>
            {
                RaisePropertyChanged(nameof(StartApplicationText));
                RaisePropertyChanged(nameof(InstalledSuccessfullyText));
            };
        }

        public ICommand StartPDFCreatorCommand { get; private set; }

        public ICommand UrlOpenCommand { get; private set; }

        public ICommand OpenUserGuideCommand { get; private set; }
        public ICommand PrioritySupportCommand { get; private set; }

        public string StartApplicationText
        {
            get { return Translation.GetStartApplication("PDFCreator " + _editionProperties.EditionName); }
        }

        public string InstalledSuccessfullyText
        {
            get { return Translation.GetInstalledSuccessfully("PDFCreator " + _editionProperties.EditionName); }
        }

        private void StartPDFCreatorExecute(object o)
        {
            // Install directory from the user input combined with the edition's application file
            // name.
            var pdfCreatorPath = PathSafe.Combine(UserInput.InstallDirectory, _editionProperties.ApplicationFilename);

            try
            {
                _processStarter.StartUnelevated(pdfCreatorPath);
                Logger.Info("User launched " + pdfCreatorPath);
            }
            catch
            {
                // A failed launch is only logged; the step still completes below, so the workflow
                // ends either way.
                Logger.Error($"There was an error while launching {pdfCreatorPath}");
            }

            // TrySetResult makes repeated clicks harmless after the first one.
            _taskCompletionSource.TrySetResult(null);
        }

        private void OpenUserGuideExecute(object o)
        {
            try
            {
                var helpFilePath = PathSafe.Combine(UserInput.InstallDirectory, @"PDFCreator_english.chm");
                // Only the lowercased code "de" selects the German help file; every other language
                // gets the English one.
                if (UserInput.LanguageIso2LetterCode.ToLower() == "de")
                    helpFilePath = PathSafe.Combine(UserInput.InstallDirectory, @"PDFCreator_german.chm");

                _processStarter.StartUnelevated(helpFilePath);
            }
            catch {}
        }

        private void PrioritySupportExecute(object obj)
        {
            var url = BuildPrioritySupportUrl(UserInput);
            UrlOpenCommand.Execute(url);
        }

        private string BuildPrioritySupportUrl(UserInput userInput)
        {
            var normalizedVersionString = GetNormalizedVersionString();
            var licenseKey = userInput.LicenseKey;
            var prioritySupportKey = _editionProperties.PrioritySupportKey;

            // Query values are inserted as they are, in the order edition key, normalized version,
            // license key.
            return $"https://go.example/priority-support?edition={prioritySupportKey}&version={normalizedVersionString}&license_key={licenseKey}";
        }

        private string GetNormalizedVersionString()
        {
            var rawNormalizedVersionString = _versionHelper.FormatWithBuildNumber();
            // Example with an input of "4.2.0 (Build 123)": it becomes "4.2.0_(Build_123)", then
            // "4.2.0__Build_123)", then "4.2.0__Build_123_", then "4.2.0_Build_123_", and the trim
            // gives "4.2.0_Build_123". The double-underscore replace makes a single pass, so three
            // underscores in a row become two.
            return rawNormalizedVersionString.Replace(" ", "_").Replace("(", "_").Replace(")", "_").Replace("__", "_").Trim('_');
        }

        private bool PrioritySupportCanExecute(object obj)
        {
            // Keeps the support button disabled for editions without a priority support key.
            return !string.IsNullOrEmpty(_editionProperties.PrioritySupportKey);
        }

        public event EventHandler ClosingRequest;

        public bool IsStepRequired(UserInput userInput)
        {
            return _setupStatusProvider.Status.InstalledSuccessfully();
        }

        /// <summary>
        /// Virtual so the banner variant can add work before returning the same completion task.
        /// </summary>
        public virtual Task ExecuteWorkflowStep(UserInput userInput)
        {
            UserInput = userInput;
            return _taskCompletionSource.Task;
        }

        public CloseButtonAction CloseButton()
        {
            return CloseButtonAction.CloseWithoutWarning;
        }
    }
}
