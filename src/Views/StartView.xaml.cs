using System.Windows;
using System.Windows.Controls;
using taldario.PDFCreator.Setup.GUI.ViewModels;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class StartView : UserControl
    {
        public StartView()
        {
            InitializeComponent();
        }

        private async void StartView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again when the view re-enters the visual tree; the update check runs once.
            Loaded -= StartView_OnLoaded;
            await ((StartViewModel)DataContext).StartView_OnLoaded();
        }
    }
}
