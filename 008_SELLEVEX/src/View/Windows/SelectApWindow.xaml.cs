/*
 * Dialog whose view model comes from the XAML DataContext, is initialized on construction and gets
 * a callback that closes the window; on closing, DialogResult becomes true when the view model
 * reports a selection.
 */
using System.ComponentModel;
using System.Windows;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Interaction logic for SelectApWindow.xaml
    /// </summary>
    public partial class SelectApWindow : Window
    {
        private SelectApWindowVM _context;

        public SelectApWindow()
        {
            InitializeComponent();
            _context = (SelectApWindowVM)DataContext;
            _context.Init();
            _context.Close = () =>
            {
                Close();
            };
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            lv555.Unsubscribe();
            // Otherwise DialogResult stays unset, so ShowDialog returns false to the caller.
            if (_context.IsSelected) DialogResult = true;
        }
    }
}
