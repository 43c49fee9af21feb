/*
 * Code-behind of the final view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class FinalView : UserControl
    {
        public FinalView()
        {
            InitializeComponent();
        }
    }
}
