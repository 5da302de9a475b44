/*
 * Shared view-model logic for incoming-document folders. It holds the document list and, for the
 * selected DocIn, the attached files, receipts and message type. Assigning SelectedDocument
 * rebuilds the file and receipt collections, selects the first file and updates the titles, so
 * every panel follows the document selection. Commands enable themselves only when the item they
 * act on is selected. They delegate to methods that resend a receipt, open request windows, unload
 * receipts or files, and view a file. Signature verification writes the package's signatures for
 * the selected file to temp files and opens the PKCS viewer.
 */
using SelleVex.GeneralViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GarbeVio;
using DravoLio;
using SELLEVEX.View.Windows;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Newtonsoft.Json;
using static GarbeVio.Exts_General;
using static GarbeVio.Exts_String;
using static SelleVex.UI.MessageBox.DialogFactory;
using System.IO;
using VellaDor.CryptAPI.Avest;

namespace SELLEVEX.View.UserControls.FoldersViewModels;

internal abstract class BaseFolderInExtended : BaseFolderIn
{
	#region Ctor & Command

	public ICommand ViewSelectedFileCommand { get; }
	public ICommand RepeatSendReceiptCommand { get; }
	public ICommand ViewReceiptsRequestsCommand { get; }
	public ICommand UnloadRequestsCommand { get; }
	public ICommand UnloadFilesWithSigsCommand { get; }
	public ICommand UnloadFilesWithoutSigsCommand { get; }

	protected BaseFolderInExtended() : base() {
		// Resending needs a selected receipt with a non-empty PackageId.
		this.RepeatSendReceiptCommand = new EdRelayCommand(x => this.RepeatSendReceipt(), _ => this.SelectedReceipt is not null && !string.IsNullOrEmpty(this.SelectedReceipt.PackageId));

		this.ViewReceiptsRequestsCommand = new EdRelayCommand(x => this.ViewRequestsForReceipts(), _ => this.SelectedReceipt != null);

		this.UnloadRequestsCommand = new EdRelayCommand(x => this.UnloadRequests(x), _ => this.SelectedReceipt != null);

		// A file with missing data cannot be viewed.
		this.ViewSelectedFileCommand = new EdRelayCommand(async x => await this.ViewSelectedFileAsync(x), _ => this.SelectedFile != null && this.SelectedFile.GotMissingData == false);

		this.UnloadFilesWithSigsCommand = new EdRelayCommand(async x => await this.UnloadFilesWithSigs(), _ => this.SelectedDocument != null);

		this.UnloadFilesWithoutSigsCommand = new EdRelayCommand(async x => await this.UnloadFilesWithoutSigsAsync(), _ => this.SelectedDocument != null);
	}

	#endregion Ctor & Command

	private bool _IsEnabledCustom = true;
	public bool IsEnabledCustom { get => _IsEnabledCustom; set => this.SetPropertyCustom(ref _IsEnabledCustom, value); }

	public ObservableCollection<DocIn> DocumentList { get; set; }

	private DocIn _SelectedDocument;

	public DocIn SelectedDocument {
		get => _SelectedDocument;
		set {
			// Refresh runs after the backing field is set, on every assignment, including null.
			this.SetPropertyCustom(ref _SelectedDocument, value);
			this.RefreshBySelectedDocIn();
		}
	}

	public ObservableCollection<In_File_ViewModel> FileList { get; set; }

	private In_File_ViewModel _SelectedFile;

	public In_File_ViewModel SelectedFile {
		get => _SelectedFile;
		set => this.SetPropertyCustom(ref _SelectedFile, value);
	}

	private string _MessageType;
	public string MessageType { get => _MessageType; set => this.SetPropertyCustom(ref _MessageType, value); }

	public ObservableCollection<Receipt_ViewModel> ReceiptList { get; set; }

	private Receipt_ViewModel _SelectedReceipt;

	public Receipt_ViewModel SelectedReceipt {
		get => _SelectedReceipt;
		set => this.SetPropertyCustom(ref _SelectedReceipt, value);
	}

	private void RepeatSendReceipt() {
		// Outside dev mode, only receipts that are waiting, failed or unsent may be resent; any
		// other status shows a warning and stops.
		if (!AppCommandArgs.IsDevModeEnabled && SelectedReceipt.SentStatus is not (SentStatusKind.Ожидаем or SentStatusKind.Ошибочно or SentStatusKind.НеОтправлена)) {
			ShowMessageStandart("Статус квитанции не позволяет выполнить повторную отправку. Для обновления данных в ИПО нажмите кнопку \"Обновить (F5)\".", MelviliaMsgBoxFlags.Warning, null, null);
			return;
		}

		try {
			var rspc = new SelleVex.Controller.BaseReceiptSender();
			rspc.RepeatReceiptProcess(SelectedDocument, SelectedReceipt.Id);
			// Reloads files and receipts from the selected document after the resend.
			RefreshBySelectedDocIn();
		}
		catch (Exception ex) {
			ShowMessage($"Не удалось повторно отправить квитанцию (115):\r\n{ex.GetRootMessage()}", MelviliaMsgBoxFlags.Error, ex.StackTrace, null);
		}
	}

	public void ViewRequestsForReceipts() {
		// Needs both a selected receipt and a selected document; a null Regdate gives a null
		// docDate.
		AckRequests_Window req = new(
		  sourceFolder: SourceFolder.Входящие,
		  recieptId: SelectedReceipt.Id,
		  regNum: SelectedDocument.RegNumber,
		  docDate: SelectedDocument.Regdate?.ToShortDateString(),
		  recieptType: SelectedReceipt.StatusCode,
		  receiptPackageId: SelectedReceipt.PackageId,
		  msgId: SelectedReceipt.MsgId);
		req.ShowDialog();
	}

	protected void RefreshBySelectedDocIn() {
		// FileList and ReceiptList must already be assigned, since they are cleared before the
		// null check; clearing first also leaves the panels empty when the selection becomes null.
		this.FileList.Clear();
		this.ReceiptList.Clear();
		this.MessageType = string.Empty;

		if (SelectedDocument == null)
			return;

		//Заполняем FileList
		foreach (In_File_ViewModel vm in SelectedDocument.AttachedFileList) {
			vm.AssociatedIcon = IconManager.GetIcon(vm.RealName);
			this.FileList.Add(vm);
		}
		//Выбираем первый файл
		this.SelectedFile = this.FileList.FirstOrDefault();
		//Обновляем заголовок "Файлы"
		this.FilesTitle = string.Format(_filesTitleFormat, this.FileList.Count);

		//Заполняем ReceiptList
		foreach (Receipt_ViewModel vm in SelectedDocument.ReceiptList)
			this.ReceiptList.Add(vm);

		// For example, three receipts give the title КВИТАНЦИИ [3].
		this.DocReceiptsTitle = $"КВИТАНЦИИ [{this.ReceiptList.Count}]";

		//Обновляем заголовки "Тип сообщения:"
		this.MessageType = SelectedDocument.MessageType;
	}

	private void UnloadRequests(object selectedItems) {
		// The parameter is expected to be the list's selected items; any other parameter does
		// nothing, and Cast throws on enumeration if an item is not a Receipt_ViewModel.
		if (selectedItems is IEnumerable<object> objList) {
			IEnumerable<Receipt_ViewModel> list = objList.Cast<Receipt_ViewModel>();
			RequestUnloader.UnloadReceiptsCustom(SourceFolder.Входящие, SelectedDocument.RegNumber, SelectedDocument.Regdate?.ToShortDateString(), list);
		}
	}

	private async Task ViewSelectedFileAsync(object parameter) {
		bool successViewed = await SelleVex.Controller.FileProcessor.ViewFileAsync(SelectedFile.Id);

		// The document is marked read only after a successful view, only if it is not yet viewed,
		// and only when the command parameter is the boolean true; the flag is set locally and
		// stored for the current user.
		if (successViewed && SelectedDocument.Viewed == false) {
			bool isMarkAsRead = parameter is bool b && b == true;

			if (isMarkAsRead) {
				SelectedDocument.Viewed = true;
				await In_Message_Viewed_Repository.InsertAsync(SelectedDocument.Id, SharedSettings.Current.UserId);
			}
		}
	}

	#region Overloads BaseFolder

	/// <summary>
	/// Remembers the selected document's id before the collection view is filtered, so
	/// TryRestoreLastSelectedItemAfterFiltration can reselect it afterwards.
	/// </summary>
	protected override void SaveSelectedItemBeforeFiltration() => this.SaveSelectedItemIdBeforeFiltration(this.SelectedDocument, _DocumentListICollView);

	/// <inheritdoc/>
	protected override void TryRestoreLastSelectedItemAfterFiltration() {
		this.SelectedDocument = this.TryRestoreSelectedIdAfterFiltration<DocIn>(DocumentList, _DocumentListICollView);
	}

	#endregion Overloads BaseFolder

	/// <summary>
	/// Метод проверки цифровой подписи.<br/>
	/// Гибридный - используется как в 1, 2, 3, 4 кат.
	/// </summary>
	public override async Task VerifySigAsync() {
		// The UI is locked behind a progress message here and unlocked in finally, including after
		// the early return for a missing file.
		MainWindow.Instance.ProgressBarView.SetText("Ожидайте...");
		MainWindow.Instance.ChangeUiForUpdateData(true);

		try {
			var db_in_file = await In_File_Repository.FindByIdAsync(SelectedFile.Id);
			if (db_in_file == null) {
				EdMessageBox.ShowStop("Тело входящего документа не найдено, возможно он удалён в результате чистки.", "Стоп");
				return;
			}

			// Writes the file body to disk for the viewer, then loads the selected document's
			// stored package JSON to find this file's signatures.
			string fPath = await In_File_Repository.DropOnDiskAsync(SelectedFile.Id, false);
			string documentJson = await UserRequestRepository.Get_FolderIn_PackageResponseAsync(SelectedDocument.PackageId);
			var package = await Task.Run(() => JsonConvert.DeserializeObject<IncomePackage>(documentJson));
			var sigs = new List<string>();

			foreach (var at in package.Attachments) {
				// The attachment is matched to the file record by id, ignoring case, and only the
				// first match is used; if none matches, an empty signature array is passed.
				if (at.Id.EqualsIgnoreCase(db_in_file.AttachmentId)) {
					foreach (var sig in at.Sign) {
						// Each base64 signature is decoded into its own GUID-named .p7s file in
						// the temp folder.
						string sigBytesPath = Path.Combine(SharedSettings.FolderTemp, $"{Guid.NewGuid()}.p7s");
						sigs.Add(sigBytesPath);
						File.WriteAllBytes(sigBytesPath, Convert.FromBase64String(sig.Data));
					}
					break;
				}
			}

			WindowHelper.ShowPkcsMessageInfo(MainWindow.Instance, fPath, db_in_file.RealName, sigs.ToArray());
		}
		catch (Exception ex) {
			EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка");
		}
		finally {
			MainWindow.Instance.ChangeUiForUpdateData(false);
			MainWindow.Instance.ProgressBarView.RestoreText();
		}
	}

	/// <summary>
	/// The two unload methods differ only in the kind passed, full here and nsig below.
	/// </summary>
	private async Task UnloadFilesWithSigs() => await MelviliaUnloader.UnloadFilesInternalAsync(UnloadKind.full, SelectedDocument.Id, SelectedDocument.PackageId, SelectedDocument.RegNumber, SelectedDocument.Regdate);

	private async Task UnloadFilesWithoutSigsAsync() => await MelviliaUnloader.UnloadFilesInternalAsync(UnloadKind.nsig, SelectedDocument.Id, SelectedDocument.PackageId, SelectedDocument.RegNumber, SelectedDocument.Regdate);
}
