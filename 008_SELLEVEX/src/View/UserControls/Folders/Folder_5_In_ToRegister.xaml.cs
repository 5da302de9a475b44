/*
 * Code-behind for the incoming to-register folder view. It takes its view model from the
 * DataContext, initializes it and routes file-list selection changes straight to the view model.
 * When the view is shown with no selected document, it selects the first row and assigns that
 * DocIn as the view model's SelectedDocument. Clicks on package and receipt identifiers open modal
 * request windows built from the selected document and receipt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLEVEX.View.Windows;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;

namespace SELLEVEX.View.UserControls.Folders;

/// <summary>
/// Логика взаимодействия для Folder_5_In_ToRegister.xaml
/// </summary>
public partial class Folder_5_In_ToRegister : ILogicFolder
{
	private readonly Folder_5_In_ToRegister_ViewModel viewModel;

	public Folder_5_In_ToRegister() {
		InitializeComponent();

		viewModel = (Folder_5_In_ToRegister_ViewModel)this.DataContext;
		viewModel.Init();

		this.FilesListView.SelectionChanged += viewModel.FilesSelectionChanged;
	}

	public void RefreshFromCache(FolderKinds folderKind) => viewModel.RefreshDocuments(folderKind);

	public void SetVisibility(Visibility visibility) {
		this.Visibility = visibility;
		if (visibility == Visibility.Visible && viewModel.SelectedDocument == null && 0 < this.DocsListView.Items.Count) {
			this.DocsListView.SelectFirstItem(this.Visibility);
			// The direct cast assumes every row of DocsListView is a DocIn.
			viewModel.SelectedDocument = (DocIn)this.DocsListView.Items[0];
		}
	}

	public string GetDocCount() => viewModel.DocCount;

	private void FilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
		if (e.ChangedButton == MouseButton.Left) {
			// Files whose data is missing are not opened; otherwise the command runs with true as
			// its parameter.
			if (viewModel.SelectedFile == null || viewModel.SelectedFile.GotMissingData)
				return;
			viewModel.ViewSelectedFileCommand.Execute(true);
		}
	}

	private void Doc_PackageId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		// Needs a selected document; a null Regdate gives a null docDate.
		DocRequests_Window req = new(
		  sourceFolder: SourceFolder.Входящие,
		  messageId: viewModel.SelectedDocument.Id,
		  pid: viewModel.SelectedDocument.PackageId,
		  regNum: viewModel.SelectedDocument.RegNumber,
		  docDate: viewModel.SelectedDocument.Regdate?.ToShortDateString());
		req.ShowDialog();
	}

	private void Receipt_MsgId_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => viewModel.ViewRequestsForReceipts();

	private void ReceiptListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) => viewModel.ViewRequestsForReceipts();

	/// <summary>
	/// Receipts allow multi-selection once the control has loaded.
	/// </summary>
	private void _this_Loaded(object sender, RoutedEventArgs e) => this.ReceiptsListView.SelectionMode = SelectionMode.Extended;
}
