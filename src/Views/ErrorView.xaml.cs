/*
 * Code-behind of the error view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
