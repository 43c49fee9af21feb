/*
 * Shows a new main window modally for the given user input. After the window closes, it returns
 * the exit reason that the injected view model recorded.
 */
using taldario.Banners.Helper;
using taldario.PDFCreator.Setup.GUI.ViewModels;
using taldario.PDFCreator.Setup.GUI.Views;
using taldario.PDFCreator.Setup.GUI.Workflow;

namespace taldario.PDFCreator.Setup.GUI
{
    public class MainWindowLauncher : IMainWindowLauncher
    {
        private readonly MainWindowViewModel _viewModel;
        private readonly IWindowHandleProvider _windowHandleProvider;

        public MainWindowLauncher(MainWindowViewModel viewModel, IWindowHandleProvider windowHandleProvider)
        {
            _viewModel = viewModel;
            _windowHandleProvider = windowHandleProvider;
        }

        public ExitReason LaunchMainWindow(UserInput userInput)
        {
            // Each call creates a new window but reuses the same view model, so view model state
            // carries over between calls.
            var mainWindow = new MainWindow(_viewModel, _windowHandleProvider);
            mainWindow.ShowDialog(userInput);
            // ShowDialog blocks until the window closes, so this reads the exit reason the view
            // model holds at that point.
            return _viewModel.ExitReason;
        }
    }
}
