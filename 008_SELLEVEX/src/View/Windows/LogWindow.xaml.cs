/*
 * Журнал хода обновления схемы БД ИПО: каждая строка от DbUpdater добавляется в конец списка.
 */
using System.Windows;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для LogWindow.xaml
    /// </summary>
    public partial class LogWindow : Window
    {
        public LogWindow()
        {
            InitializeComponent();
        }

        public void AddItem(string text)
        {
            logLB.Items.Add(text);
            logLB.ScrollIntoView(text);
        }
    }
}
