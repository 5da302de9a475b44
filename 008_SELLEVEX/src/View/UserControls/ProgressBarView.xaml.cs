/*
 * Shows a progress bar that runs without end, with a status label beneath it. Callers swap the
 * label text with SetText during a long step, and RestoreText puts back the same default message
 * the markup starts with.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLEVEX.View.UserControls
{
    /// <summary>
    /// Логика взаимодействия для ProgressBarView.xaml
    /// </summary>
    public partial class ProgressBarView : UserControl
    {
        public ProgressBarView()
        {
            InitializeComponent();
        }


        private void BrakeBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        public void SetText(string text)
        {
            UserStateLabel.Content = text;
        }

        public void RestoreText()
        {
            UserStateLabel.Content = "Обработка данных...";
        }
    }
}
