/*
 * Code-behind for a loading-progress user control; it only loads the markup defined in the XAML
 * file.
 */
using System.Windows.Controls;

namespace SELLEVEX.View.UserControls.CustomControls
{
    /// <summary>
    /// Interaction logic for LoadingProgressUC.xaml
    /// </summary>
    public partial class LoadingProgressUC : UserControl
    {
        public LoadingProgressUC()
        {
            InitializeComponent();
        }
    }
}
