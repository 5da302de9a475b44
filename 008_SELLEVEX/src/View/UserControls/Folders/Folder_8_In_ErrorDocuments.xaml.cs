using SELLEVEX.View.UserControls.FoldersViewModels;
using SELLEVEX.View.Windows;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.Folders
{
    public partial class Folder_8_In_ErrorDocuments : UserControl, ILogicFolder
    {
        private readonly Folder_8_In_ErrorDocuments_ViewModel viewModel;

        public Folder_8_In_ErrorDocuments()
        {
            InitializeComponent();

            // Получение доступа к данным ViewModel
            viewModel = (Folder_8_In_ErrorDocuments_ViewModel)DataContext;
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
            if (visibility == Visibility.Visible && viewModel.SelectedDocument == null && DocsListView.Items.Count > 0)
            {
                DocsListView.SelectFirstItem(Visibility);
                viewModel.SelectedDocument = (DocIn)DocsListView.Items[0];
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
        /// Открытие окна запросов по документу
        /// </summary>
        private void Doc_PackageId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var docRequestsWindow = new DocRequests_Window(
                SourceFolder.Входящие,
                viewModel.SelectedDocument.Id,
                viewModel.SelectedDocument.PackageId,
                viewModel.SelectedDocument.RegNumber,
                viewModel.SelectedDocument.ReceiveDate.ToShortDateString());
            docRequestsWindow.ShowDialog();
        }

        /// <summary>
        /// Открытие окна запросов по квитанциям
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
        private void FilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                viewModel.ViewSelectedFileCommand.Execute(true);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // В целях управления несколькими квитанциями выставляется тип выбоа
            ReceiptsListView.SelectionMode = SelectionMode.Extended;
        }
    }
}
