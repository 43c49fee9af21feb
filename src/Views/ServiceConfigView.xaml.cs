using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class ServiceConfigView : UserControl
    {
        public ServiceConfigView()
        {
            // Loads the XAML markup; this view has no code-behind logic.
            InitializeComponent();
        }
    }
}
