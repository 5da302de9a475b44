using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelleVex.Enumerates;
using SELLEVEX.View.Windows;
using SELLEVEX.View.UserControls.FoldersViewModels;

namespace SELLEVEX.View.UserControls.Folders
{
    public partial class Folder_9_In_ErrorReceipts : UserControl, ILogicFolder
    {
        private readonly Folder_9_In_ErrorReceipts_ViewModel viewModel;
        public Folder_9_In_ErrorReceipts()
        {
            InitializeComponent();

            // Получение доступа к данным ViewModel
            viewModel = (Folder_9_In_ErrorReceipts_ViewModel)DataContext;
            viewModel.Init();

            // В целях управления несколькими квитанциями выставляется тип выбоа
            mailListView.SelectionMode = SelectionMode.Extended;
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
            if (visibility == Visibility.Visible && viewModel.SelectedErrorRecept == null && mailListView.Items.Count > 0)
            {
                mailListView.SelectFirstItem(Visibility);
                viewModel.SelectedErrorRecept = (SelleVex.GeneralViewModels.In_Receipt_Error_ViewModel)mailListView.Items[0];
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
        /// Окно запросов по квитанциям
        /// </summary>
        private void Doc_PackageId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var ackRequestsWindow = new AckRequests_Window(
               SourceFolder.ВходящиеСбКвит,
               viewModel.SelectedErrorRecept.Id,
               viewModel.SelectedErrorRecept.RegNumber,
               viewModel.SelectedErrorRecept.Regdate?.ToShortDateString(),
               MessageStatus._1_Unknown,        //<------- Статус.
               viewModel.SelectedErrorRecept.PackageId,
               null);
            ackRequestsWindow.ShowDialog();
        }

        /// <summary>
        /// Повторная обработка выбранных ошибочных квитанций
        /// </summary>
        private async void RepeatReceiptProcessPopupMenuItem_Click(object sender, RoutedEventArgs e)
        {
           await viewModel.RepeatProcessingAsync(mailListView.SelectedItems);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // В целях управления несколькими квитанциями выставляется тип выбоа
            mailListView.SelectionMode = SelectionMode.Extended;
        }
    }
}
