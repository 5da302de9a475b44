/*
 * A WPF user control whose view model is the DataContext set up by its XAML. It implements
 * ILogicFolder by passing refresh, visibility and count requests to that view model. It also
 * handles list events: a double-click opens the selected record through the current provider, two
 * list views stretch one column to fill spare width, the context menu is suppressed when nothing
 * is selected, and clicking a status opens the upload window for the document being sent. The
 * static Instance lets other code reach the last control built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SELLEVEX.View.Windows;
using SelleVex.GeneralViewModels;

namespace SELLEVEX.View.UserControls.Folders
{
    // ReSharper disable once InconsistentNaming
    public partial class Folder_2_Out_Sending : ILogicFolder
    {
        /// <summary>
        /// Every ILogicFolder member of this control forwards to this view model, so the control
        /// keeps no document state of its own.
        /// </summary>
        public readonly Folder_2_Out_Sending_ViewModel viewModel;
        /// <summary>
        /// Each construction overwrites this, so it always refers to the most recently created
        /// control.
        /// </summary>
        public static Folder_2_Out_Sending Instance { get; private set; }

        public Folder_2_Out_Sending()
        {
            InitializeComponent();
            Instance = this;
            // InitializeComponent must run first because it creates the DataContext from the XAML.
            // A DataContext of any other type makes this cast throw.
            this.viewModel = (Folder_2_Out_Sending_ViewModel) DataContext;
            this.viewModel.Init();
        }

        public void RefreshFromCache(FolderKinds folderKind)
        {
            viewModel.RefreshDocuments(folderKind);
        }

        public void SetVisibility(Visibility visibility)
        {
            Visibility = visibility;

            // Setting Single and then Extended leaves the grid in Extended mode. The intermediate
            // value means the grid records a mode change even when it was already Extended.
            if (visibility == Visibility.Visible)
            {
                //фикс бага с невыбором первого документа при переключении на папку
                DataGrid_Documents.SelectionMode = SelectionMode.Single;
                DataGrid_Documents.SelectionMode = SelectionMode.Extended;
            }
        }

        public string GetDocCount()
        {
            return viewModel.DocCount;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs when the control is shown and when it is hidden, so any filter on the
            // document grid is removed and every row returns.
            if (DataGrid_Documents.Items.Filter != null) DataGrid_Documents.Items.Filter = null;
        }

        /// <summary>
        /// Stretches one column over the width the other columns leave free. For example, a
        /// 500-wide list with columns of 100, 200 (dynamic) and 80 gives 500 − 180 − 32 = 288 for
        /// the dynamic column. The index must exist in Columns.
        /// </summary>
        private void ResizeDynamicColumn(ListView lv, int dynamicColumnIndex)
        {
            var listViewColumns = lv.View as GridView;

            if (listViewColumns != null)
            {
                //1) Determine the Width position for each column using the .ActualWidth property.
                var columnActualWidthDictionary= new Dictionary<int, double>();
                int i = 0;
                foreach (var column in listViewColumns.Columns)
                {
                    columnActualWidthDictionary.Add(i, column.ActualWidth);
                    i++;
                }

                //2) Check wether whether we have space for the Dynamic column ReSize

                const int additionalSpace = 32;
                // Subtract spaces occupied by fixed columns
                var fixedSpace = columnActualWidthDictionary.Where(x => x.Key != dynamicColumnIndex).Sum(x => x.Value);
                // Subtract space required by margin/padding
                double currentDynamicSpace = lv.ActualWidth - fixedSpace - additionalSpace;

                // If the other columns plus the 32-unit allowance already fill the list, every
                // width is left unchanged.
                if (currentDynamicSpace > 0)
                {
                    //3) Determine the new computed Width of the Dynamic column
                    listViewColumns.Columns[dynamicColumnIndex].Width = 1;
                    listViewColumns.Columns[dynamicColumnIndex].Width = double.NaN;
                    listViewColumns.Columns[dynamicColumnIndex].Width = currentDynamicSpace;
                }
            }
        }

        private async void DataGrid_Documents_Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reads the grid's selected value rather than the clicked row. A selection that is not
            // a DocOutSending does nothing, and the record is opened by its RcIsn.
            var item = DataGrid_Documents.SelectedValue;
            var doc = item as DocOutSending;

            if (doc != null) await SelleVex.Delo.Hatiko.CurrentProvider.ViewRcAsync(doc.RcIsn);
        }

        private void DataGrid_Addressees_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var grid = sender as ListView;
            // Column 1, the second column, is the one that stretches in both the addressee and
            // file lists.
            if (grid != null) ResizeDynamicColumn(grid, 1);
        }

        private void DataGrid_Files_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var grid = sender as ListView;
            if (grid != null) ResizeDynamicColumn(grid, 1);
        }

        private void Documents_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool showContextMenu = false;
            if (viewModel.SelectedItem != null) showContextMenu = true;
            // Marking the event as handled stops the menu from opening while no document is
            // selected.
            if (!showContextMenu) e.Handled = true;
        }

        private void StatusDocument_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a modal upload window, owned by the main window, only for the document the
            // sender thread is sending now. When nothing is being sent, the short-circuit means
            // the selection is never read.
            if (SenderThread.IsSendingFileNow && viewModel.SelectedItem.Id == SenderThread.DocId)
            {
                var l = new FileUploadWindow(Application.Current.MainWindow);
                l.ShowDialog();
            }
        }
    }
}
