using SelleVex.Parameters;
using System.Windows.Controls;
using System.Windows.Input;
using SelleVex.Enumerates;
using System.Windows;
using SelleVex.Delo;
using SELLEVEX.View.Windows;
using SELLEVEX.View.UserControls.FoldersViewModels;

namespace SELLEVEX.View.UserControls.Folders
{
    public partial class Folder_7_In_Refused : UserControl, ILogicFolder
    {
        private readonly Folder_7_In_Refused_ViewModel viewModel;

        public LogicFolderKind FType { get; set; }

        public Folder_7_In_Refused()
        {
            InitializeComponent();

            // Получение доступа к данным ViewModel
            viewModel = (Folder_7_In_Refused_ViewModel)DataContext;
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
            if (visibility == Visibility.Visible && viewModel.SelectedDocument == null && docsListView.Items.Count > 0)
            {
                docsListView.SelectFirstItem(Visibility);
                viewModel.SelectedDocument = (SelleVex.GeneralViewModels.DocIn)docsListView.Items[0];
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
                viewModel.SelectedDocument.Regdate?.ToShortDateString());
            docRequestsWindow.ShowDialog();
        }

        /// <summary>
        /// Открытие окна запросов по квитанциям
        /// </summary>
        private void Receipt_MsgId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.ViewRequestsForReceipts();
        }

        /// <summary>
        /// Просмотр файла
        /// </summary>
        private void FilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                viewModel.ViewSelectedFileCommand.Execute(false);
        }

        private void ReceiptListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.ViewRequestsForReceipts();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // В целях управления несколькими квитанциями выставляется тип выбоа
            ReceiptsListView.SelectionMode = SelectionMode.Extended;
        }
    }
}
