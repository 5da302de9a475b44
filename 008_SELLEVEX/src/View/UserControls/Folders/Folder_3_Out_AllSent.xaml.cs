/*
 * A WPF user control whose view model comes from its XAML DataContext. It shows a document list
 * with addressee, file and receipt tables, and ILogicFolder calls are passed to the view model.
 * When a document appears with nothing selected, the first row is selected and the same item is
 * given to the view model. Four view-model events call back into the control to sort the tables
 * again and update column widths. Clicking a document's or receipt's package id opens a modal
 * request window filled from the view model's current document and receipt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarbeVio;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SELLEVEX.View.Windows;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;

namespace SELLEVEX.View.UserControls.Folders
{
    // ReSharper disable once InconsistentNaming
    public partial class Folder_3_Out_AllSent : ILogicFolder
    {
        public readonly Folder_3_Out_AllSent_ViewModel viewModel;

        public Folder_3_Out_AllSent()
        {
            InitializeComponent();
            this.viewModel = (Folder_3_Out_AllSent_ViewModel) DataContext;
            this.viewModel.Init();
            // These handlers are attached after Init, so events raised during Init are not handled
            // here. Later, each event makes the matching table sort again and recompute its
            // widths.
            this.viewModel.RepeatDocSort += () => RepeatDocSort();
            this.viewModel.RepeatAddressSort += () => RepeatAddressSort();
            this.viewModel.RepeatFileSort += () => RepeatFileSort();
            this.viewModel.RepeatRecieptSort += () => RepeatRecieptSort();
        }

        public void RefreshFromCache(FolderKinds folderKind)
        {
            viewModel.RefreshDocuments(folderKind);
        }

        public void SetVisibility(Visibility visibility)
        {
            Visibility = visibility;

            if (visibility == Visibility.Visible)
            {
                // This acts only when the folder is shown with no current document and at least
                // one row. The first row is selected, and the view model receives the same item,
                // which must be a DocOut for the cast to succeed.
                if (viewModel.SelectedDocOut == null && DataGrid_Documents.Items.Count > 0)
                {
                    DataGrid_Documents.SelectFirstItem(Visibility);
                    viewModel.SelectedDocOut = (DocOut)DataGrid_Documents.Items[0];
                }
            }
        }

        public string GetDocCount()
        {
            return viewModel.DocCount;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both filters are cleared on every visibility change. A search applied by
            // ApplyFilterToAddressees therefore does not carry over to the next time the folder is
            // shown.
            if (DataGrid_Documents.Items.Filter != null) DataGrid_Documents.Items.Filter = null;
            if (DataGrid_Addressees.Items.Filter != null) DataGrid_Addressees.Items.Filter = null;
        }

        private async void Documents_Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click opens the record. The document comes from the row
            // that raised the event, not from the selection, and is opened by its Isn.
            if (e.ChangedButton == MouseButton.Left)
            {
                var row = sender as ListViewItem;

                if (row != null)
                {
                    var item = row.Content;
                    var doc = item as DocOut;

                    if (doc != null) await SelleVex.Delo.Hatiko.CurrentProvider.ViewRcAsync(doc.Isn);
                }
            }
        }

        /// <summary>
        /// Puts a case-insensitive filter on the addressee list that keeps rows whose Name or
        /// SmdoCode contains the filter text. With no selected document nothing changes, so any
        /// earlier filter stays in place.
        /// </summary>
        public void ApplyFilterToAddressees()
        {
            var searchString = adrFilterTextBoxWCB.FilterValue;
            var selectedDocument = DataGrid_Documents.SelectedItem as DocOut;

            if (selectedDocument != null)
            {
                DataGrid_Addressees.Items.Filter = e =>
                {
                    var x = e as Addressee;

                    if (x.Name.ContainsIgnoreCase(searchString) || x.SmdoCode.ContainsIgnoreCase(searchString))
                        return true;

                    return false;
                };
            }
        }

        private void PackageIdDocument_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Needs a selected document. The date is passed as a short date string in the current
            // culture.
            var f = new DocRequests_Window(SourceFolder.Исходящие,
                viewModel.SelectedDocOut.Id,
                viewModel.SelectedDocOut.PackageId,
                viewModel.SelectedDocOut.RegNum,
                viewModel.SelectedDocOut.DocDate.ToShortDateString());
            f.ShowDialog();
        }

        private void PackageIdReciept_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Combines the selected receipt's fields with the selected document's registration
            // number and date, so both a receipt and a document must be selected.
            var f = new AckRequests_Window(SourceFolder.Исходящие,
                viewModel.SelectedReceipt.Id,
                viewModel.SelectedDocOut.RegNum,
                viewModel.SelectedDocOut.DocDate.ToShortDateString(),
                viewModel.SelectedReceipt.StatusCode,
                viewModel.SelectedReceipt.PackageId,
                viewModel.SelectedReceipt.MsgId);

            f.ShowDialog();
        }

        private void DataGrid_Documents_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool showContextMenu = false;
            if (viewModel.SelectedDocOut != null) showContextMenu = true;
            if (!showContextMenu) e.Handled = true;
        }

        private void RepeatDocSort()
        {
            DataGrid_Documents.RepeatSort();
            DataGrid_Documents.UpdateListViewWidthEvent();
        }

        private void RepeatAddressSort()
        {
            DataGrid_Addressees.RepeatSort();
            // After sorting again, the first addressee is selected and scrolled into view.
            DataGrid_Addressees.SelectFirstItem(Visibility.Visible);
            try
            {
                // With an empty list, Items[0] throws. The empty catch skips only the scroll, and
                // the width update still runs.
                DataGrid_Addressees.ScrollIntoView(DataGrid_Addressees.Items[0]);
            }
            catch { }
            DataGrid_Addressees.UpdateListViewWidthEvent();
        }

        private void RepeatFileSort()
        {
            // Unlike RepeatAddressSort, the file and receipt tables get no forced first-row
            // selection.
            Files_table.RepeatSort();
            Files_table.UpdateListViewWidthEvent();
        }

        private void RepeatRecieptSort()
        {
            Reciept_table.RepeatSort();
            Reciept_table.UpdateListViewWidthEvent();
        }
    }
}
