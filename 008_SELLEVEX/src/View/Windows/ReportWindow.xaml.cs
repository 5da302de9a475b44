/*
 * Puts a report string into a disabled, wrapping text box; the second constructor also replaces
 * the default title.
 */
using System.Windows;

namespace SELLEVEX.View.Windows
{
    public partial class ReportWindow
    {
        public ReportWindow(string report)
        {
            InitializeComponent();
            TextBox.Text = report;
        }

        public ReportWindow(string report, string title)
        {
            InitializeComponent();
            Title = title;
            TextBox.Text = report;
        }
    }
}
