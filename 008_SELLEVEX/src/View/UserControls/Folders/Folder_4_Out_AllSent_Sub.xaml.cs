/*
 * A WPF user control that shows outgoing documents for one of several folder kinds, with
 * addressee, file and receipt lists and a view model taken from its XAML DataContext. Each refresh
 * first records the folder kind, which rebinds the count column to the per-addressee count for
 * that kind, and then asks the view model to reload. Hiding the control clears the list filters.
 * For one kind, hiding also saves ShowOnlySoDocs to shared settings, which depends on a license
 * flag. View-model events trigger sorting the lists again, and package id clicks open modal
 * request windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SELLEVEX.View.Windows;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using Data = System.Windows.Data;

namespace SELLEVEX.View.UserControls.Folders
{
    // ReSharper disable once InconsistentNaming
    public partial class Folder_4_Out_AllSent_Sub : ILogicFolder
    {
        public readonly Folder_4_Out_AllSent_Sub_ViewModel viewModel;

        /// <summary>
        /// Backing field for FType. When the control is hidden, its value decides whether
        /// ShowOnlyForSo is saved.
        /// </summary>
        private FolderKinds fType;

        /// <summary>
        /// Assigning a kind rebinds the count column to that kind's per-addressee count property.
        /// For example, _070_OutAllSentDelivAddr binds AddresseeCountDeliveredAddressee. A kind not
        /// listed keeps the previous binding.
        /// </summary>
        public FolderKinds FType
        {
            get { return fType; }
            set
            {
                fType = value;
                switch (value)
                {
                    case FolderKinds._040_OutAllSentNotDeliv:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountNotDeliveredDispatcher");
                        break;

                    case FolderKinds._050_OutAllSentDelivDisp:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountDeliveredDispatcher");
                        break;

                    case FolderKinds._060_OutAllSentDelivDispErr:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountDeliveredDispatcherError");
                        break;

                    case FolderKinds._070_OutAllSentDelivAddr:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountDeliveredAddressee");
                        break;

                    case FolderKinds._080_OutAllSentDelivAddrErr:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountDeliveredAddresseeError");
                        break;

                    case FolderKinds._090_OutAllSentRegistered:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountRegistered");
                        break;

                    case FolderKinds._100_OutAllSentRefused:
                        docs_Col_CurrentStateCount.DisplayMemberBinding = new Data.Binding("AddresseeCountRefused");
                        break;
                }
            }
        }

        public Folder_4_Out_AllSent_Sub()
        {
            InitializeComponent();
            this.viewModel = (Folder_4_Out_AllSent_Sub_ViewModel) DataContext;
            this.viewModel.Init();
            // These handlers are attached after Init, so events raised during Init are not handled
            // here. Later, each event sorts its list again and updates its column widths.
            this.viewModel.RepeatDocSort += () => RepeatDocSort();
            this.viewModel.RepeatAddressSort += () => RepeatAddressSort();
            this.viewModel.RepeatFileSort += () => RepeatFileSort();
            this.viewModel.RepeatRecieptSort += () => RepeatRecieptSort();
        }

        public void RefreshFromCache(FolderKinds folderKind)
        {
            // FType is set first so the count column already points at the right property when the
            // view model reloads the documents for this kind.
            FType = folderKind;
            viewModel.RefreshDocuments(folderKind);
        }

        public void SetVisibility(Visibility visibility)
        {
            Visibility = visibility;

            if (visibility == Visibility.Visible)
            {
                // This acts only when the folder is shown with no current document and at least
                // one row. The first row is selected, and the view model receives the same item,
                // which must be a DocOut.
                if (viewModel.SelectedDocument == null && docs_list.Items.Count > 0)
                {
                    docs_list.SelectFirstItem(Visibility);
                    viewModel.SelectedDocument = (DocOut)docs_list.Items[0];
                }
            }
        }

        public string GetDocCount()
        {
            return viewModel.DocCount;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // These filters are cleared on every visibility change, whether the control is shown
            // or hidden.
            if (docs_list.Items.Filter != null) docs_list.Items.Filter = null;
            if (address_list.Items.Filter != null) address_list.Items.Filter = null;

            // This runs only when the control becomes hidden.
            if (e.NewValue is bool b && b == false)
            {
                //Дополнительная фильтрация для папки: "Отправленные: доставлены-Получателю"
                if (FType == FolderKinds._070_OutAllSentDelivAddr)
                {
                    // The view model's ShowOnlySoDocs is stored only when
                    // LicenseChecker.Contains_SOBR is set; otherwise false is stored. The settings
                    // are then written to file.
                    SharedSettings.Current.ShowOnlyForSo = LicenseChecker.Contains_SOBR ? viewModel.ShowOnlySoDocs : false;
                    SharedSettings.SaveToFile(false);
                }
            }
        }

        private async void DataGrid_Documents_Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Here the sender is a DataGridRow and the document comes from its Item.
                // Double-clicks with any button other than the left one do nothing.
                var row = sender as DataGridRow;

                if (row != null)
                {
                    var item = row.Item;
                    var doc = item as DocOut;

                    if (doc != null) await SelleVex.Delo.Hatiko.CurrentProvider.ViewRcAsync(doc.Isn);
                }
            }
        }

        private void Documents_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool showContextMenu = false;
            if (viewModel.SelectedDocument != null) showContextMenu = true;
            if (!showContextMenu) e.Handled = true;
        }

        private void PackageIdDocument_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Needs a selected document. The date is passed as a short date string in the current
            // culture.
            var f = new DocRequests_Window(SourceFolder.Исходящие,
                viewModel.SelectedDocument.Id,
                viewModel.SelectedDocument.PackageId,
                viewModel.SelectedDocument.RegNum,
                viewModel.SelectedDocument.DocDate.ToShortDateString());
            f.ShowDialog();
        }

        private void PackageIdReciept_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The null-conditional reads let this window open with no selected document, passing
            // null for the number and date. A receipt must still be selected.
            var f = new AckRequests_Window(SourceFolder.Исходящие,
                viewModel.SelectedReceipt.Id,
                viewModel.SelectedDocument?.RegNum,
                viewModel.SelectedDocument?.DocDate.ToShortDateString(),
                viewModel.SelectedReceipt.StatusCode,
                viewModel.SelectedReceipt.PackageId,
                viewModel.SelectedReceipt.MsgId);
            f.ShowDialog();
        }

        private async void docs_list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the record for the selected value rather than a clicked row. A selection that
            // is not a DocOut is ignored.
            var item = docs_list.SelectedValue;
            var doc = item as DocOut;

            if (doc != null) await SelleVex.Delo.Hatiko.CurrentProvider.ViewRcAsync(doc.Isn);
        }

        private void RepeatRecieptSort()
        {
            reciept_list.RepeatSort();
            reciept_list.UpdateListViewWidthEvent();
        }

        private void RepeatFileSort()
        {
            files_list.RepeatSort();
            files_list.UpdateListViewWidthEvent();
        }
        private void RepeatAddressSort()
        {
            address_list.RepeatSort();
            // After sorting again, the first addressee is selected and scrolled into view.
            address_list.SelectFirstItem(Visibility.Visible);
            try
            {
                // With an empty list, Items[0] throws. The empty catch skips only the scroll, and
                // the width update still runs.
                address_list.ScrollIntoView(address_list.Items[0]);
            }
            catch{}
            address_list.UpdateListViewWidthEvent();
        }

        /// <summary>
        /// Unlike RepeatAddressSort, no first-row selection is forced after the documents are
        /// sorted again.
        /// </summary>
        private void RepeatDocSort()
        {
            docs_list.RepeatSort();
            docs_list.UpdateListViewWidthEvent();
        }
    }
}
