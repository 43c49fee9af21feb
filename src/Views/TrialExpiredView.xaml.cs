using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class TrialExpiredView : UserControl
    {
        public TrialExpiredView()
        {
            // Loads the XAML markup; this view has no code-behind logic.
            InitializeComponent();
        }
    }
}
