using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using SELLEVEX.View.Windows;
using SelleVex.Enumerates;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;
using SylaVia;
using SELLEVEX.View.UserControls.FoldersViewModels;

namespace SELLEVEX.View.UserControls.Folders
{
    public partial class Folder_6_In_Registered : UserControl, ILogicFolder
    {
        private readonly Folder_6_In_Registered_ViewModel viewModel;

        public Folder_6_In_Registered()
        {
            InitializeComponent();

            // Получение доступа к данным ViewModel
            viewModel = (Folder_6_In_Registered_ViewModel)DataContext;
            viewModel.Init();
        }

        /// <summary>
        /// Обновление из локальной базы данных
        /// </summary>
        /// <param name="folderKind"></param>
        public void RefreshFromCache(FolderKinds folderKind)
        {
            viewModel.RefreshDocuments(folderKind);
        }

        /// <summary>
        /// Установка элементам управления визуальности
        /// </summary>
        /// <param name="visibility"> Значения видимости </param>
        public void SetVisibility(Visibility visibility)
        {
            Visibility = visibility;
            if (visibility == Visibility.Visible && viewModel.SelectedDocument == null && DataGrid_Documents.Items.Count > 0)
            {
                DataGrid_Documents.SelectFirstItem(Visibility);
                viewModel.SelectedDocument = (SelleVex.GeneralViewModels.DocIn)DataGrid_Documents.Items[0];
            }
        }

        /// <summary>
        /// Получение количества документов в папке для отображения
        /// </summary>
        /// <returns> Количество документов в папке </returns>
        public string GetDocCount()
        {
            return viewModel.DocCount;
        }

        /// <summary>
        /// Просмотр документа по двойному щелчку ЛКМ
        /// </summary>
        private void DataGrid_Documents_Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                viewModel.ViewSelectedFileCommand.Execute(true);
        }

        /// <summary>
        /// Открытие документа в ДЕЛО по двойному щелчку по сообщению
        /// </summary>
        private async void DocListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.SelectedDocument != null)
                await Hatiko.CurrentProvider.ViewRcAsync(viewModel.SelectedDocument.Isn, ViewRcKind.CardAndCabFromRc);
        }

        /// <summary>
        /// Окно запросов по документам
        /// </summary>
        private void Doc_PackageId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var docRequestsWindow = new DocRequests_Window(
                SourceFolder.Входящие,
                viewModel.SelectedDocument.Id,
                viewModel.SelectedDocument.PackageId,
                viewModel.SelectedDocument.RegNumber,
                viewModel.SelectedDocument.Regdate?.ToShortDateString());
            docRequestsWindow.ShowDialog();
        }

        /// <summary>
        /// Окно запросов по квитанциям
        /// </summary>
        private void Receipt_MsgId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.ViewRequestsForReceipts();
        }

        private void ReceiptListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.ViewRequestsForReceipts();
        }

        /// <summary>
        /// Просмотр файла
        /// </summary>
        private void FileListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                viewModel.ViewSelectedFileCommand.Execute(false);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // В целях управления несколькими квитанциями выставляется тип выбоа
            ReceiptsListView.SelectionMode = SelectionMode.Extended;
        }
    }
}
