/*
 * Code-behind of the running-apps check view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    public partial class CheckForRunningAppsView : UserControl
    {
        public CheckForRunningAppsView()
        {
            InitializeComponent();
        }
    }
}
