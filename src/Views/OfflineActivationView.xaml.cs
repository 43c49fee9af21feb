using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class OfflineActivationView : UserControl
    {
        public OfflineActivationView()
        {
            // Loads the XAML markup; this view has no code-behind logic.
            InitializeComponent();
        }
    }
}
