// Stand-in for the taldario.Banners ad service client: no ad service exists, so no banner is ever returned.
using System;
using System.Threading.Tasks;
using System.Windows;

namespace taldario.Banners
{
    public interface IBanner
    {
    }

    public interface IBannerManager
    {
        Task<IBanner> GetRandomBanner(string slot);
        Task LoadBanners();
    }

    /// <summary>A banner shown inside the window.</summary>
    public class InlineBanner : IBanner
    {
        public Lazy<UIElement> UiElement { get; set; }
    }

    /// <summary>A banner that is a program of its own, started over the setup window.</summary>
    public class OverlayBanner : IBanner
    {
        public string ExePath { get; set; }
        public string Arguments { get; set; }
    }

    public class BannerManager : IBannerManager
    {
        public Task LoadBanners() => Task.CompletedTask;

        /// <summary>Always null: there are no banners to choose from.</summary>
        public Task<IBanner> GetRandomBanner(string slot) => Task.FromResult<IBanner>(null);
    }
}

namespace taldario.Banners.Helper
{
    public interface IWindowHandleProvider
    {
        void UnHideMainWindow();
    }

    /// <summary>Keeps the setup's main window so it can be shown again after an overlay banner hid it.</summary>
    public class WindowHandleProvider : IWindowHandleProvider
    {
        public Window MainWindow { get; set; }

        public void UnHideMainWindow()
        {
            var window = MainWindow;
            window?.Dispatcher.Invoke(() =>
            {
                window.Visibility = Visibility.Visible;
                window.Activate();
            });
        }
    }
}
