/*
 * Code-behind for the outgoing to-send folder view. It takes its view model from the DataContext
 * and initializes it. The view model then calls back into the view through four events: re-sort
 * the document list, the addressee list or the file list, or select the first document. Selection
 * is kept in step in both directions: the list view's first row is selected visually, then the
 * matching DocOut in DocumentList is found by Isn and flagged IsSelected. The checkbox and
 * combo-box handlers re-run outgoing-document verification before the titles are refreshed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravoLio;
using Ookii.Dialogs.Wpf;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;

namespace SELLEVEX.View.UserControls.Folders;

/// <summary>
/// Логика взаимодействия для Folder_1_Out_ToSend.xaml
/// </summary>
public partial class Folder_1_Out_ToSend : ILogicFolder
{
	public readonly Folder_1_Out_ToSend_ViewModel viewModel;

	public Folder_1_Out_ToSend() {
		InitializeComponent();

		// The cast throws if the DataContext holds another type, and a null DataContext makes the
		// Init call fail, so the XAML must supply this view model.
		viewModel = (Folder_1_Out_ToSend_ViewModel)this.DataContext;
		viewModel.Init();

		viewModel.RepeatDocSort += () => RepeatDocSort();
		viewModel.RepeatAddressesSort += () => RepeatAddressSort();
		viewModel.RepeatFilesSort += () => RepeatFileSort();
		viewModel.SelectFirst += () => SelectFirst();
	}

	public void RefreshFromCache(FolderKinds folderKind) => viewModel.RefreshDocuments(folderKind);

	public void SetVisibility(Visibility visibility) {
		this.Visibility = visibility;
		// Auto-selection happens only when the folder is shown and no document is already flagged
		// IsSelected.
		if (visibility == Visibility.Visible && viewModel.DocumentList?.FirstOrDefault(x => x.IsSelected) == null)
			if (viewModel.DocumentList.Count > 0) {
				DocsListView.SelectFirstItem(this.Visibility);

				if (DocsListView.Items.Count > 0) {
					if (DocsListView.Items[0] is DocOut item) {
						// The visible first row is matched back to DocumentList by Isn rather than
						// by position before its IsSelected flag is set.
						DocOut firstDoc = viewModel.DocumentList.FirstOrDefault(x => x.Isn == item.Isn);
						if (firstDoc != null)
							firstDoc.IsSelected = true;
					}
				}
			}

		// Several documents can be selected at once only when the license includes multi-send;
		// otherwise the list allows a single selection.
		if (visibility == Visibility.Visible)
			DocsListView.SelectionMode = (LicenseChecker.Contains_Multi_Send) ? SelectionMode.Extended : SelectionMode.Single;
	}

	private void SelectFirst() {
		if (viewModel.DocumentList.Count > 0) {
			DocsListView.SelectFirstItem(Visibility.Visible);

			if (DocsListView.Items.Count > 0)
				if (DocsListView.Items[0] is DocOut item) {
					DocOut firstDoc = viewModel.DocumentList.FirstOrDefault(x => x.Isn == item.Isn);
					if (firstDoc != null)
						firstDoc.IsSelected = true;
				}
		}
	}

	public string GetDocCount() => viewModel.DocCount;

	private async void messageTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
		// Verification is skipped while the combo box has no items source.
		if (sender is ComboBox cmb && cmb.ItemsSource != null)
			await viewModel.VerifyDocOutAsync();
	}

	private async void addrCheckBox_Click(object sender, RoutedEventArgs e) {
		await viewModel.VerifyDocOutAsync();
		viewModel.UpdateAddresseeTitle();
	}

	private async void fileCheckBox_Click(object sender, RoutedEventArgs e) {
		await viewModel.VerifyDocOutAsync();
		viewModel.UpdateFilesTitle();
	}

	private async void docsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
		if (DocsListView.SelectedValue is DocOut dm)
			await Hatiko.CurrentProvider.ViewRcAsync(dm.Isn);
	}

	private void RepeatDocSort() => DocsListView.RepeatSort();
	private void RepeatAddressSort() => AddressList.RepeatSort();
	private void RepeatFileSort() => FilesList.RepeatSort();
    /// <summary>
    /// Cancels the context menu by marking the opening event handled whenever no outgoing document
    /// is selected.
    /// </summary>
    private void DocsListView_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
        var isDocSelected = false;

        if (viewModel.SelectedDocOut != null)
            isDocSelected = true;

        if(!isDocSelected)
            e.Handled = true;
    }
}
