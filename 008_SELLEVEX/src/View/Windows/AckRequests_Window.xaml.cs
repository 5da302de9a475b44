/*
 * Code-behind for a window that lists the requests tied to one delivery receipt. The constructor
 * builds the view model from the receipt's values and makes it the DataContext, replacing the
 * instance the XAML creates, then puts the loaded request count in the title. Double-clicking a
 * row runs the details command, and closing the window unsubscribes the list view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SelleVex.Enumerates;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для AckRequests_Window.xaml
    /// </summary>
    public partial class AckRequests_Window
    {
        private readonly AckRequests_Window_ViewModel viewModel;

        public AckRequests_Window(SourceFolder sourceFolder, Int32 recieptId, String regNum, String docDate,
            MessageStatus recieptType, String receiptPackageId, String msgId)
        {
            InitializeComponent();

            viewModel = new AckRequests_Window_ViewModel(sourceFolder, recieptId, regNum, docDate, recieptType, receiptPackageId, msgId);
            DataContext = viewModel;

            Title = $"ЗАПРОСЫ [{viewModel.Requests.Count}]";
        }

        private void ListViewItem_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // The command runs without checking CanExecute; ShowRequest itself returns when no row
            // is current.
            viewModel.ShowRequestCommand.Execute(null);
        }

        private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            DataGrid_Requests.Unsubscribe();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid_Requests.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
        }
    }
}
