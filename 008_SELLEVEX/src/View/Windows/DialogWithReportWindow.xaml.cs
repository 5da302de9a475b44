/*
 * Итог групповой операции: краткая сводка сверху и подробный отчёт (причины, по которым операция
 * к части документов неприменима) в поле ниже; пустой отчёт не показывается.
 */
using System.Windows;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для DialogWithReportWindow.xaml
    /// </summary>
    public partial class DialogWithReportWindow : Window
    {
        public DialogWithReportWindow(string summary, string report)
        {
            InitializeComponent();
            summaryTB.Text = summary;
            reportTB.Text = report;
            if (string.IsNullOrEmpty(report))
                reportTB.Visibility = Visibility.Collapsed;
        }
    }
}
