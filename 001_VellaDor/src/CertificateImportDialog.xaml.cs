using System.Windows;

namespace VellaDor
{
    /// <summary>
    /// Выбор действий с сертификатом ID-карты: c1 - импорт в хранилище Авест, c2 - сохранение в файл
    /// </summary>
    public partial class CertificateImportDialog : Window
    {
        public CertificateImportDialog()
        {
            InitializeComponent();
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
