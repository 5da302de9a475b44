/*
 * Code-behind for a window that lists the requests of one document. Unlike the receipt window, it
 * keeps the view model the XAML DataContext creates. It stores the constructor arguments until
 * Loaded, then awaits the view model's first load, puts the request count in the title and turns
 * on extended selection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using SelleVex.Enumerates;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для DocRequests_Window.xaml
    /// </summary>
    public partial class DocRequests_Window
    {
        private readonly DocRequests_Window_ViewModel viewModel;
        readonly SourceFolder _sourceFolder;
        readonly Int32 _messageId;
        readonly String _pid, _regNum, _docDate;

        public DocRequests_Window(SourceFolder sourceFolder, Int32 messageId, String pid, String regNum, String docDate)
        {
            InitializeComponent();
            // The cast depends on the DataContext element in DocRequests_Window.xaml and has to
            // run after InitializeComponent.
            viewModel = (DocRequests_Window_ViewModel) DataContext;
            _sourceFolder = sourceFolder;
            _messageId = messageId;
            _pid = pid;
            _regNum = regNum;
            _docDate = docDate;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
           await viewModel.InitFirstAsync(_sourceFolder, _messageId, _pid, _regNum, _docDate);
           Title = $"ЗАПРОСЫ [{viewModel.Requests.Count}]";

            DataGrid_Requests.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
        }

        private void Window_Closing(Object sender, CancelEventArgs e)
        {
            DataGrid_Requests.Unsubscribe();
        }
    }
}
