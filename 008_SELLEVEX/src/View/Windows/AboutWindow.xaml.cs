/*
 * "О программе": наименование системы, версия и дата сборки, прочитанные при запуске (App.FillSoftwareVersion).
 */
using System.Windows;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(Window owner)
        {
            InitializeComponent();
            if (owner != null) Owner = owner;
        }
    }
}
