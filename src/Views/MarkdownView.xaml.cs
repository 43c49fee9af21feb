using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class MarkdownView : UserControl
    {
        public MarkdownView()
        {
            // Loads the XAML markup; this view has no code-behind logic.
            InitializeComponent();
        }
    }
}
