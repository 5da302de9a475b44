/*
 * View model of the folder "incoming / to register": the delivered incoming documents of the cache
 * that are neither registered nor refused. The selected document can be registered in the SED
 * (DocumentRegistrator.RegisterAsync, which opens the registration dialog) or refused (RefusalDialog
 * gives the code and reason, DocumentRegistrator.ManualRefuse sends the refusal receipt); both end
 * with a refresh of the folders. Selecting a file shows its PDF image (or the PDF itself) in the
 * preview panel through PreviewHelper; the other file, receipt and unload commands come from
 * BaseFolderInExtended.
 */
using DravoLio;
using GarbeVio;
using SELLEVEX.Logic;
using SELLEVEX.View.Windows;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    /// <summary>
    /// View model of the folder of delivered incoming documents that are neither registered nor
    /// refused; its lists are rebuilt in RefreshDocuments and its commands act on SelectedDocument
    /// and SelectedFile.
    /// </summary>
    internal sealed class Folder_5_In_ToRegister_ViewModel : BaseFolderInExtended
    {
        private Uri _previewSource;

        public Folder_5_In_ToRegister_ViewModel()
        {
            DocumentList = new ObservableCollection<DocIn>();
            FileList = new ObservableCollection<In_File_ViewModel>();
            ReceiptList = new ObservableCollection<Receipt_ViewModel>();
            _DocumentListICollView = CollectionViewSource.GetDefaultView(DocumentList);
            // An empty or null DocumentListFilter shows every document. Otherwise a document stays
            // visible when any one of sender code, sender name, reg number, contents or package id
            // matches through ContainsIgnoreCase.
            _DocumentListICollView.Filter = x => string.IsNullOrEmpty(DocumentListFilter) ||
                                                 ((DocIn)x).SenderCode.ContainsIgnoreCase(DocumentListFilter) ||
                                                 ((DocIn)x).SenderName.ContainsIgnoreCase(DocumentListFilter) ||
                                                 ((DocIn)x).RegNumber.ContainsIgnoreCase(DocumentListFilter) ||
                                                 ((DocIn)x).Contents.ContainsIgnoreCase(DocumentListFilter) ||
                                                 ((DocIn)x).PackageId.ContainsIgnoreCase(DocumentListFilter);

            UpdateDocDetailsCommand = new EdRelayCommand(x => UpdateDocDetails(), x => SelectedDocument != null);
            VerifySigCommand = new EdRelayCommand(async x => await VerifySigAsync(), x => SelectedFile != null);
            // Register and Refuse also need IsEnabledCustom. RegisterAsync clears it while the
            // registration runs, so a second click cannot start a parallel registration of the
            // same document.
            RegisterCommand = new EdRelayCommand(async x => await RegisterAsync(), x => SelectedDocument != null && IsEnabledCustom);
            RefuseCommand = new EdRelayCommand(async x => await RefuseAsync(), x => SelectedDocument != null && IsEnabledCustom);
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Регистрация выбранного документа в СЭД
        /// </summary>
        public ICommand RegisterCommand { get; }

        /// <summary>
        /// Отказ в регистрации выбранного документа
        /// </summary>
        public ICommand RefuseCommand { get; }

        /// <summary>
        /// Файл для предпросмотра (WebBrowserBehavior.BindableSource)
        /// </summary>
        public Uri PreviewSource
        {
            get => _previewSource;
            set
            {
                // PreviewVisibility is computed from _previewSource and has no setter of its own,
                // so its change has to be raised here after the field is set, or the panel would
                // keep its old visibility.
                SetPropertyCustom(ref _previewSource, value);
                OnPropertyChanged(nameof(PreviewVisibility));
            }
        }

        /// <summary>
        /// Панель предпросмотра видна, когда есть что показать
        /// </summary>
        public Visibility PreviewVisibility => _previewSource == null ? Visibility.Collapsed : Visibility.Visible;

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            // The current selection is remembered before the list is cleared, so that
            // TryRestoreSelectedLastSelected at the end of this method can select the same
            // document again if it is still present.
            SaveSelectedItemId(SelectedDocument, _DocumentListICollView);
            FileList.Clear();
            ReceiptList.Clear();
            MessageType = string.Empty;
            FilesTitle = string.Format(_filesTitleFormat, 0);
            DocReceiptsTitle = $"КВИТАНЦИИ [{0}]";

            // Only statuses 10 (delivered, not confirmed) and 20 (delivered and confirmed) count
            // as waiting for registration. Documents of the cache in any other status are left
            // out.
            var toRegister = BaseDataList<ListInNotRegistered, DocIn>.Instance.Data
                .Where(x => x.Status == IncomingDocumentStatus._10_DeliveredNotConfirmed || x.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed)
                .ToList();
            List<DocIn> oldDocs = toRegister.Where(x => !x.IsOais).ToList();
            List<DocIn> oaisDocs = toRegister.Where(x => x.IsOais).ToList();
            // TempUpdater.ShowAP switches the folder between OAIS documents and all other
            // documents. The two lists never share a document, because each one is selected by
            // IsOais.
            List<DocIn> shown = TempUpdater.ShowAP ? oaisDocs : oldDocs;

            // Hidden documents are counted before the ShowHD filter is applied. For example, with
            // 5 documents of which 2 are hidden and ShowHD off, DocumentList gets 3 documents and
            // the title receives 3 and 2.
            int countHidden = shown.Count(x => x.HiddenLevel != HiddenLevelKind.Видимый);
            DocumentList.Clear();
            foreach (DocIn d in shown)
            {
                if (TempUpdater.ShowHD || d.HiddenLevel == HiddenLevelKind.Видимый)
                    DocumentList.Add(d);
            }

            TopDocsTitle = string.Format(_topDocsTitleFormatS, DocumentList.Count, countHidden);

            // Without an OAIS license only the non-OAIS count is passed to SetDocCount.
            if (LicenseChecker.Contains_OAIS_ANY)
                SetDocCount(oldDocs.Count, oaisDocs.Count);
            else
                SetDocCount(oldDocs.Count);

            SelectedDocument = TryRestoreSelectedLastSelected(DocumentList, _DocumentListICollView);
        }

        public override void UpdateDocDetails()
        {
            // This requires SelectedDocument to still be in DocumentList, because First throws
            // when no document has that Id. The command's CanExecute only checks that something is
            // selected.
            DocIn localDocIn = DocumentList.First(x => x.Id == SelectedDocument.Id);
            // The addresses and receipts are reloaded into the list's own instance, and that
            // instance is then assigned as the selection again so that the bindings pick up the
            // refreshed data.
            BaseDataList<ListInNotRegistered, DocIn>.Instance.UpdateAddrsAndReceipts(localDocIn);
            SelectedDocument = localDocIn;
            OnPropertyChanged(nameof(ReceiptList));
        }

        /// <summary>
        /// Смена выбранного файла: выгрузка его PDF-образа для предпросмотра
        /// </summary>
        public async void FilesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The old preview is cleared first, so that while the new file is loading, or after it
            // fails, or after an early return, the panel is collapsed rather than showing the
            // previous file.
            PreviewSource = null;

            var file = SelectedFile;
            var document = SelectedDocument;
            // Both references are captured before the await; the check after the unload compares
            // against this captured file.
            if (file == null || document == null || file.GotMissingData)
                return;

            try
            {
                string unloadFolder = PreviewHelper.GetPreviewUnloadPath(document.Id);
                // PreviewHelper keeps a file id to path map. A file already unloaded in this
                // session is shown from that path, and only a new one is written to the document's
                // preview folder and added to the map.
                if (!PreviewHelper.IsFileExist(file.Id, out string path))
                {
                    path = await In_File_Repository.DropOnDiskForPreviewAsync(file.Id, unloadFolder);
                    // An empty path means nothing was unloaded, so the preview stays collapsed.
                    if (string.IsNullOrEmpty(path))
                        return;
                    PreviewHelper.AddFileToHashPaths(file.Id, path);
                }

                // Пока файл выгружался, могли выбрать другой
                if (SelectedFile == file)
                    PreviewSource = new Uri(path);
            }
            catch (Exception ex)
            {
                // Preview errors only go to the trace log. The user sees no message, and
                // PreviewSource stays null.
                TraceLogger.Instance.Write($"Предпросмотр файла (id:{file.Id}): {ex.GetRootMessage()}", nameof(FilesSelectionChanged));
            }
        }

        private async Task RegisterAsync()
        {
            // The finally block restores IsEnabledCustom even when registration throws. Without
            // it, Register and Refuse would stay disabled.
            IsEnabledCustom = false;
            try
            {
                bool registered = await DocumentRegistrator.Instance.RegisterAsync(SelectedDocument);
                // All folders are refreshed only when RegisterAsync reports success. A cancelled
                // or failed registration leaves the lists unchanged.
                if (registered)
                    await MainWindow.Instance.ForceUpdateAsync(LogicFolderKind.All);
            }
            finally
            {
                IsEnabledCustom = true;
            }
        }

        private async Task RefuseAsync()
        {
            DocIn document = SelectedDocument;
            // AskRefusalReason is passed as a callback rather than called here, so ManualRefuse
            // decides when the dialog is shown. The refusal is sent with the captured document's
            // id, sender abonent id and package id.
            bool refused = DocumentRegistrator.Instance.ManualRefuse(document.Id, document.SenderIdAbonent, document.PackageId, AskRefusalReason);
            if (refused)
                await MainWindow.Instance.ForceUpdateAsync(LogicFolderKind.All);
        }

        /// <summary>
        /// Код (2 - отказ, 1 - категория) и причина отказа; null - пользователь передумал
        /// </summary>
        private static Tuple<short, string> AskRefusalReason()
        {
            // MainWindow is set as the owner, so the modal dialog belongs to the main window and
            // stays above it.
            var dialog = new RefusalDialog { Owner = MainWindow.Instance };
            // ShowDialog returns a nullable bool. Both false and null count as cancelled and give
            // null, which means the user changed their mind.
            if (dialog.ShowDialog() != true)
                return null;

            return Tuple.Create(dialog.ErrorCode, dialog.Reason);
        }
    }
}
