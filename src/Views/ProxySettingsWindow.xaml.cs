using System.Windows;
using taldario.PDFCreator.Setup.GUI.Interactions;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class ProxySettingsWindow : Window
    {
        private readonly ProxySettingsInteraction _interaction;

        public ProxySettingsWindow(ProxySettingsInteraction interaction)
        {
            InitializeComponent();
            _interaction = interaction;
            // Reset so that closing the window without OK reports failure, even if the interaction
            // object is reused.
            _interaction.Success = false;
            DataContext = interaction;
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            _interaction.Success = true;
            // Setting DialogResult closes the modal window and makes ShowDialog return.
            DialogResult = true;
        }
    }
}
