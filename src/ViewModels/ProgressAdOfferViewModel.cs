using taldario.Banners;
using taldario.PDFCreator.Setup.GUI.Banners;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Translations;
using System;
using System.Threading.Tasks;
using System.Windows;
using taldario.Banners.Helper;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    /// <summary>
    /// Progress screen that may swap the progress bar for an inline ad or run an overlay offer
    /// while the install runs.
    /// </summary>
    public class ProgressAdOfferViewModel : ProgressViewModel
    {
        private readonly IBannerManagerFactory _bannerManagerFactory;
        private readonly IProcessStarter _processStarter;
        private readonly IWindowHandleProvider _windowHandleProvider;
        private UIElement _adBanner;
        private Task<IBanner> _bannerTask;
        private bool _showAdPanel;
        private TaskCompletionSource<bool> _adTaskCompletionSource;

        public TimeSpan MaximumOverlayDisplayTime { get; set; } = TimeSpan.FromSeconds(60);

        public TimeSpan MinimumBannerDisplayTime { get; set; } = TimeSpan.FromSeconds(20);

        public ProgressAdOfferViewModel(IBannerManagerFactory bannerManagerFactory, ITranslationUpdater translationUpdater, ISetupRunner setupRunner, ISetupStatusProvider setupStatusProvider, IProcessStarter processStarter, IWindowHandleProvider windowHandleProvider) : base(translationUpdater, setupRunner, setupStatusProvider)
        {
            _bannerManagerFactory = bannerManagerFactory;
            _processStarter = processStarter;
            _windowHandleProvider = windowHandleProvider;
            _adTaskCompletionSource = new TaskCompletionSource<bool>();
            // The base view waits on this task; it completes only after the ad phase ends, whether
            // or not an ad was shown.
            MinimumDisplayTimeTask = _adTaskCompletionSource.Task;
        }

        public override Task MinimumDisplayTimeTask { get; }

        public UIElement AdBanner
        {
            get => _adBanner;
            set
            {
                SetProperty(ref _adBanner, value);
                ShowAdPanel = true;
            }
        }

        public override bool ShowAdPanel
        {
            get => _showAdPanel;
            set => SetProperty(ref _showAdPanel, value);
        }

        public override async Task ExecuteWorkflowStep(UserInput userInput)
        {
            // The banner request and the install start together, so a slow banner never delays the
            // install.
            var bannerManager = _bannerManagerFactory.BuildBannerManager(userInput.LanguageIso2LetterCode);

            // Start banner as task, so we can check how long it takes
            _bannerTask = bannerManager.GetRandomBanner("setup_progress");
            var bannerTimeout = TimeSpan.FromSeconds(3); // Wait at most 3s for the banner to be there

            var installTask = base.ExecuteWorkflowStep(userInput);

            // After 3 seconds without a banner the screen shows no ad at all; a banner that
            // arrives later is ignored.
            await Task.WhenAny(_bannerTask, Task.Delay(bannerTimeout));

            // This part of the progress view only needs to be shown if the banner was loaded successfully within 3s
            // Otherwise, there is no advertising being shown
            try
            {
                if (_bannerTask.IsCompleted)
                {
                    var banner = await _bannerTask;

                    // Replace the progress bar control by an ad/overlay banner control
                    switch (banner)
                    {
                        case OverlayBanner overlayBanner:
                            await ShowOverlayBanner(overlayBanner);
                            break;

                        case InlineBanner inlineBanner:
                            AdBanner = inlineBanner.UiElement.Value;
                            // In this part we must delay the progress installation because
                            // an install is done by one thread and another thread
                            // will take over printing the advertising. 
                            await Task.Delay(MinimumBannerDisplayTime);
                            break;
                    }
                }
                // TrySetResult is used here and in the catch, so a failure in the ad phase still
                // releases the minimum display time.
                _adTaskCompletionSource.TrySetResult(true);
            }
            catch (Exception)
            {
                _adTaskCompletionSource.TrySetResult(true);
            }

            // after the progressbar reached 100% wait for the setup to close
            await installTask;
        }

        /// <summary>
        /// Runs the offer installer and waits until it exits or MaximumOverlayDisplayTime passes,
        /// whichever comes first. A timeout leaves the process running.
        /// </summary>
        private async Task ShowOverlayBanner(OverlayBanner overlayBanner)
        {
            var setupTask = Task.Run(() =>
            {
                // Run setup with same elevation level => we don't need elevated permissions
                var setup = _processStarter.StartWithSameElevation(overlayBanner.ExePath, overlayBanner.Arguments);
                setup.WaitForExit();

                // Show the setup window again
                _windowHandleProvider.UnHideMainWindow();
            });

            var finishedTask =
                await Task.WhenAny(Task.Delay(MaximumOverlayDisplayTime), setupTask);

            // WhenAny does not throw, so a faulted setup task is awaited again to let the
            // exception reach the caller's catch.
            if (finishedTask.IsFaulted)
            {
                await finishedTask; // To trigger the exception
            }
        }
    }
}
