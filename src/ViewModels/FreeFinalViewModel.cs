/*
 * Final step variant that also shows a banner. When the step runs it stores the UserInput and
 * starts fetching a random "setup_final" banner for the user's language. It then returns the base
 * step's task without waiting for the fetch. The fetched banner is shown only if it is an inline
 * banner; in that case BannerControl is set and announced once the fetch finishes.
 */
using System.Threading.Tasks;
using System.Windows;
using taldario.PDFCreator.Setup.GUI.Banners;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using taldario.PDFCreator.Setup.GUI.Installer;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class FreeFinalViewModel : FinalViewModel
    {
        private readonly IBannerManagerFactory _bannerManagerFactory;

        public override bool ShowBanner => true;

        public UIElement BannerControl { get; private set; }

        public FreeFinalViewModel(ITranslationUpdater translationUpdater, IUrlOpenCommand urlOpenCommand, ICurrentVersionHelper currentVersionHelper ,IEditionProperties editionProperties, IBannerManagerFactory bannerManagerFactory, ISetupStatusProvider setupStatusProvider, IProcessStarter processStarter)
            : base(translationUpdater, urlOpenCommand, currentVersionHelper, editionProperties, setupStatusProvider, processStarter)
        {
            _bannerManagerFactory = bannerManagerFactory;
        }

        public override async Task ExecuteWorkflowStep(UserInput userInput)
        {
            // Set before ApplyBanner because the banner manager is built from this input's
            // language code; the base method assigns the same object again.
            UserInput = userInput;
            // Not awaited, so the step appears at once and the banner shows up later, once it has
            // loaded.
            ApplyBanner();
            await base.ExecuteWorkflowStep(userInput);
        }

        private async Task ApplyBanner()
        {
            var bannerManager = _bannerManagerFactory.BuildBannerManager(UserInput.LanguageIso2LetterCode);

            // Any other banner type or a null result leaves BannerControl unset, so nothing extra
            // is shown.
            if (await bannerManager.GetRandomBanner("setup_final") is taldario.Banners.InlineBanner inlineBanner)
            {
                BannerControl = inlineBanner.UiElement.Value;
                RaisePropertyChanged(nameof(BannerControl));
            }
        }
    }
}
