/*
 * Code-behind for a loading user control; it only initializes the components declared in the XAML
 * file.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLEVEX.View.UserControls.CustomControls
{
    /// <summary>
    /// Interaction logic for LoadingUC.xaml
    /// </summary>
    public partial class LoadingUC : UserControl
    {
        public LoadingUC()
        {
            InitializeComponent();
        }
    }
}
