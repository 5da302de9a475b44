/*
 * Заставка на время проверок при запуске и подключения к маршрутизатору: текст и, если задано,
 * бегущий индикатор (имеет смысл, когда ожидание асинхронное и окно успевает перерисовываться).
 * Вызывающий сам показывает окно (Show) и закрывает его (Close).
 */
using System.Windows;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        /// <param name="showProgress">Показывать бегущий индикатор</param>
        /// <param name="text">Текст заставки</param>
        public LoadingWindow(bool showProgress, string text)
        {
            InitializeComponent();
            textTB.Text = text;
            progressPB.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
