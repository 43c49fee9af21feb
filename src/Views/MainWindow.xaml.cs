/*
 * Wizard window that hosts MainWindowViewModel and turns view-model interactions into real
 * dialogs. ShowDialog(UserInput) stores the input, and the Loaded handler awaits the view model's
 * Run with it and then closes the window. Closing goes through CloseWindow, which sets
 * _closeRequested so that OnClosing lets the close through. Any other close, such as the title
 * bar's X, is cancelled and turned into the view model's close command. Interactions may arrive
 * from other threads and are shown synchronously on the UI thread, chosen by their type.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using taldario.Banners.Helper;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.ViewModels;
using taldario.PDFCreator.Setup.GUI.Workflow;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    /// <summary>
    /// The wizard window: runs the workflow when loaded, closes when it ends or a step asks to,
    /// and shows the dialogs the view models raise through the interaction request.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _viewModel;
        private UserInput _userInput;
        /// <summary>
        /// Set on the first CloseWindow call. It makes later CloseWindow calls do nothing and lets
        /// OnClosing pass the close.
        /// </summary>
        private bool _closeRequested;

        /// <summary>
        /// Creates the view model of the licence/markdown overlay. Set by the start, which holds the
        /// ITranslationUpdater that MarkdownViewModel needs (MainWindowLauncher passes only two arguments).
        /// </summary>
        public static Func<MarkdownViewModel> CreateMarkdownViewModel { get; set; }

        public MainWindow(MainWindowViewModel viewModel, IWindowHandleProvider windowHandleProvider)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;

            // Only the concrete WindowHandleProvider is told about this window; other
            // implementations are left as they are.
            if (windowHandleProvider is WindowHandleProvider provider)
                provider.MainWindow = this;

            // Subscribed before Run: each step forwards its ClosingRequest to the handlers present when it starts.
            viewModel.ClosingRequest += (sender, args) => Dispatcher.Invoke(CloseWindow);
            ((InteractionRequest)viewModel.InteractionRequest).SetHandler(HandleInteraction);
        }

        public void ShowDialog(UserInput userInput)
        {
            // Must be set before ShowDialog, because the Loaded handler passes it to Run.
            _userInput = userInput;
            ShowDialog();
        }

        /// <summary>
        /// When Run completes, the window closes. If a step has already requested closing,
        /// CloseWindow ignores the repeat.
        /// </summary>
        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            await _viewModel.Run(_userInput);
            CloseWindow();
        }

        private void CloseWindow()
        {
            if (_closeRequested)
                return;
            // Set before Close so that OnClosing, which runs during Close, sees the request and
            // does not cancel it.
            _closeRequested = true;
            Close();
        }

        /// <summary>
        /// The title bar's X acts like the close button: it may ask first and does nothing while it is hidden.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // A cancelled close is passed to the close command later through BeginInvoke, outside
            // the closing event.
            if (!_closeRequested)
            {
                e.Cancel = true;
                if (_viewModel.ShowCloseButton)
                    Dispatcher.BeginInvoke(new Action(() => _viewModel.CloseWindowCommand.Execute(null)));
            }

            base.OnClosing(e);
        }

        private Task HandleInteraction(object interaction)
        {
            // Dispatcher.Invoke blocks until the dialog is closed. The filled Response or proxy
            // values are therefore in place before the completed task is returned.
            Dispatcher.Invoke(() => ShowInteraction(interaction));
            return Task.CompletedTask;
        }

        private void ShowInteraction(object interaction)
        {
            switch (interaction)
            {
                case MessageInteraction message:
                    var result = MessageBox.Show(this, message.Text, Title, ToButton(message.Options), ToImage(message.Icon));
                    message.Response = ToResponse(result);
                    break;
                case ProxySettingsInteraction proxySettings:
                    new ProxySettingsWindow(proxySettings) { Owner = this }.ShowDialog();
                    break;
                case ShowMarkdownInteraction markdown:
                    ShowMarkdown(markdown);
                    break;
                default:
                    // An unknown interaction type throws, and so does null; for null the message
                    // ends without a type name.
                    throw new NotSupportedException("No dialog for interaction " + interaction?.GetType().Name);
            }
        }

        private void ShowMarkdown(ShowMarkdownInteraction interaction)
        {
            // CreateMarkdownViewModel must be set before any markdown interaction arrives;
            // otherwise this line throws.
            var viewModel = CreateMarkdownViewModel?.Invoke() ?? throw new InvalidOperationException("MainWindow.CreateMarkdownViewModel is not set");
            var window = new Window
            {
                Owner = this,
                Title = interaction.Title,
                Width = 600,
                Height = 500,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Content = new MarkdownView { DataContext = viewModel }
            };
            // FinishInteraction in the overlay's view model closes this window, which ends the
            // modal ShowDialog below.
            viewModel.InteractionFinished += (sender, args) => window.Close();
            viewModel.SetInteraction(interaction);
            window.ShowDialog();
        }

        private static MessageBoxButton ToButton(MessageOptions options)
        {
            switch (options)
            {
                case MessageOptions.OKCancel: return MessageBoxButton.OKCancel;
                case MessageOptions.YesNo: return MessageBoxButton.YesNo;
                case MessageOptions.YesNoCancel: return MessageBoxButton.YesNoCancel;
                default: return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToImage(MessageIcon icon)
        {
            switch (icon)
            {
                case MessageIcon.Info: return MessageBoxImage.Information;
                case MessageIcon.Question: return MessageBoxImage.Question;
                case MessageIcon.Warning: return MessageBoxImage.Warning;
                case MessageIcon.Error: return MessageBoxImage.Error;
                default: return MessageBoxImage.None;
            }
        }

        private static MessageResponse ToResponse(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.OK: return MessageResponse.OK;
                case MessageBoxResult.Yes: return MessageResponse.Yes;
                case MessageBoxResult.No: return MessageResponse.No;
                // Cancel, None and any other result map to Cancel.
                default: return MessageResponse.Cancel;
            }
        }
    }
}
