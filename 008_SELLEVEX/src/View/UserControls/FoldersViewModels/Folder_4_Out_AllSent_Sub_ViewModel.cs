/*
 * View model of the sub-folders of "all sent" (folders 040-100: router / addressee states). One
 * instance per folder: RefreshDocuments takes the sent documents of the cache that have at least one
 * addressee in the folder's state group (the same groups as DocOut.GetAddresseeCount) and shows, for
 * the selected document, those addressees, its files and the selected addressee's receipts. The
 * "delivered to addressee" folder can show only documents addressed to the system of appeals.
 */
using DravoLio;
using GarbeVio;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    /// <summary>
    /// IUpdate.Update and UpdateDocDetails both rebuild through RefreshDocuments with the last
    /// folder kind, so an instance keeps showing the folder it was last given.
    /// </summary>
    public sealed class Folder_4_Out_AllSent_Sub_ViewModel : BaseFolderOut, IUpdate
    {
        /// <summary>
        /// Set by the view and invoked after the matching list has been refilled, so its sort is
        /// applied again.
        /// </summary>
        public Action RepeatDocSort;
        public Action RepeatAddressSort;
        public Action RepeatFileSort;
        public Action RepeatRecieptSort;

        /// <summary>
        /// This default holds until RefreshDocuments first sets the folder; the addressee state
        /// test and the SO checkbox visibility depend on it.
        /// </summary>
        private FolderKinds _folderKind = FolderKinds._040_OutAllSentNotDeliv;
        private DocOut _selectedDocument;
        private Addressee _selectedAddressee;
        private FileOut _selectedFile;
        private Receipt_ViewModel _selectedReceipt;
        /// <summary>
        /// The initial value is set in Init: on only with the SOBR licence and the saved
        /// ShowOnlyForSo equal to true.
        /// </summary>
        private bool _showOnlySoDocs;

        public Folder_4_Out_AllSent_Sub_ViewModel()
        {
            DocumentList = new ObservableCollection<DocOut>();
            AddresseeList = new ObservableCollection<Addressee>();
            FilesList = new ObservableCollection<FileOut>();
            ReceiptList = new ObservableCollection<Receipt_ViewModel>();
            _DocumentListICollView = CollectionViewSource.GetDefaultView(DocumentList);
            // Hides rows whose RegNum, Contents and PackageId all lack the filter text, ignoring
            // case; an empty filter shows every row.
            _DocumentListICollView.Filter = x => string.IsNullOrEmpty(DocumentListFilter) ||
                                                 ((DocOut)x).RegNum.ContainsIgnoreCase(DocumentListFilter) ||
                                                 ((DocOut)x).Contents.ContainsIgnoreCase(DocumentListFilter) ||
                                                 ((DocOut)x).PackageId.ContainsIgnoreCase(DocumentListFilter);

            // The can-execute checks are re-evaluated through CommandManager requery, so the
            // buttons become enabled once a document, receipt or file is selected.
            HidePacketCommand = new EdRelayCommand(x => HidePackets(), x => SelectedDocument != null);
            UpdateDocDetailsCommand = new EdRelayCommand(x => UpdateDocDetails(), x => SelectedDocument != null);
            UnloadRequestsCommand = new EdRelayCommand(x => UnloadRequests(x), x => SelectedReceipt != null);
            VerifySigCommand = new EdRelayCommand(async x => await VerifySigAsync(), x => SelectedFile != null);
        }

        public override void Init()
        {
            _showOnlySoDocs = LicenseChecker.Contains_SOBR && SharedSettings.Current.ShowOnlyForSo == true;
        }

        public ICommand HidePacketCommand { get; }

        public ICommand UnloadRequestsCommand { get; }

        #region Bindings

        public ObservableCollection<Addressee> AddresseeList { get; }

        public ObservableCollection<FileOut> FilesList { get; }

        public ObservableCollection<Receipt_ViewModel> ReceiptList { get; }

        public DocOut SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                // The lists are refreshed even when the same document is set again, because
                // SetPropertyCustom returns before them only for itself; the chain is document →
                // addressees and files → receipts.
                SetPropertyCustom(ref _selectedDocument, value);
                RefreshAddresses();
                RefreshFiles();
            }
        }

        public Addressee SelectedAddressee
        {
            get => _selectedAddressee;
            set
            {
                // Refilling receipts also resets SelectedReceipt to the first receipt of the new
                // addressee.
                SetPropertyCustom(ref _selectedAddressee, value);
                RefreshReceipts();
            }
        }

        public FileOut SelectedFile
        {
            get => _selectedFile;
            set => SetPropertyCustom(ref _selectedFile, value);
        }

        public Receipt_ViewModel SelectedReceipt
        {
            get => _selectedReceipt;
            set => SetPropertyCustom(ref _selectedReceipt, value);
        }

        /// <summary>
        /// Только документы, адресованные в систему обращений (папка "Адресаты / Доставленные")
        /// </summary>
        public bool ShowOnlySoDocs
        {
            get => _showOnlySoDocs;
            set
            {
                // Toggling rebuilds the document list of the current folder at once.
                SetPropertyCustom(ref _showOnlySoDocs, value);
                RefreshDocuments(_folderKind);
            }
        }

        /// <summary>
        /// Флажок ShowOnlySoDocs есть только в папке "Адресаты / Доставленные" при лицензии СОБР
        /// </summary>
        public Visibility ShowOnlySoDocsVisibility => IsSoFilterFolder ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The SO filter applies only to folder 070 with the SOBR licence; in every other folder
        /// ShowOnlySoDocs has no effect.
        /// </summary>
        private bool IsSoFilterFolder => _folderKind == FolderKinds._070_OutAllSentDelivAddr && LicenseChecker.Contains_SOBR;

        public string AddressesTitle => $"АДРЕСАТЫ [{AddresseeList.Count}]";

        public string ReceiptTitle => $"КВИТАНЦИИ [{ReceiptList.Count}]";

        #endregion

        /// <summary>
        /// Адресат находится в состоянии, которое собирает папка
        /// </summary>
        private bool IsInFolderState(Addressee a)
        {
            // Each folder matches a fixed set of status codes, and a document appears in several
            // folders when its addressees differ: one addressee at 405 and another at 420 puts it
            // in both 070 and 090.
            switch (_folderKind)
            {
                case FolderKinds._040_OutAllSentNotDeliv:
                    return a.SmdoStatusCode == MessageStatus._100_Created || a.SmdoStatusCode == MessageStatus._110_SentToDispatcher;
                case FolderKinds._050_OutAllSentDelivDisp:
                    return a.SmdoStatusCode == MessageStatus._205_DeliveredToDispatcher || a.SmdoStatusCode == MessageStatus._215_SentToAddressee;
                case FolderKinds._060_OutAllSentDelivDispErr:
                    return a.SmdoStatusCode == MessageStatus._200_DeliveredToDispatcherError
                           || a.SmdoStatusCode == MessageStatus._210_Obsolete_SentToAddresseeError
                           || a.SmdoStatusCode == MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected
                           || a.SmdoStatusCode == MessageStatus._220_SentToAddresseeError
                           || a.SmdoStatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected;
                case FolderKinds._070_OutAllSentDelivAddr:
                    return a.SmdoStatusCode == MessageStatus._405_DeliveredToAddressee;
                case FolderKinds._080_OutAllSentDelivAddrErr:
                    return a.SmdoStatusCode == MessageStatus._400_DeliveredToAddresseeError;
                case FolderKinds._090_OutAllSentRegistered:
                    return a.SmdoStatusCode == MessageStatus._420_Registered;
                case FolderKinds._100_OutAllSentRefused:
                    return a.SmdoStatusCode == MessageStatus._410_RefusedError || a.SmdoStatusCode == MessageStatus._415_Refused;
                // Any other folder kind matches no addressee, so the list comes out empty.
                default:
                    return false;
            }
        }

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            _folderKind = folderKind;
            // The selected Id is kept before the list is rebuilt from new items, so the selection
            // is restored by Id and not by reference.
            var id = SelectedDocument?.Id;

            var docs = new List<DocOut>();
            foreach (var item in BaseDataList<ListOutAllSent, DocOut>.Instance.Data)
            {
                // Each pass builds items from the cache through Clone and recomputes their
                // addressee counts before the state test.
                var doc = (DocOut)item.Clone();
                doc.GetAddresseeCount();
                if (doc.AddresseeList.Any(IsInFolderState))
                    docs.Add(doc);
            }

            if (IsSoFilterFolder && ShowOnlySoDocs)
                docs = docs.Where(x => x.AddresseeList.Any(y => y.FlagAdrIsSystemObr())).ToList();

            // The counts are taken after the folder and SO filters but before the user, AP and
            // hidden filters, so the folder counter ignores those view options.
            if (LicenseChecker.Contains_OAIS_ANY)
                SetDocCount(docs.Count(x => !x.IsOais), docs.Count(x => x.IsOais));
            else
                SetDocCount(docs.Count(x => !x.IsOais));

            if (TempUpdater.ShowOnlyCurrentUserRecords)
                docs = docs.Where(x => x.UserIdMelvilia == SharedSettings.Current.UserId).ToList();
            // With ShowAP on only OAIS documents remain; with it off, only the others.
            docs = docs.Where(x => x.IsOais == TempUpdater.ShowAP).ToList();
            // Hidden documents are counted before they are dropped, so the title reports them even
            // when they are not shown.
            int hiddenDocsCount = docs.Count(x => x.Hidden);
            if (!TempUpdater.ShowHD)
                docs = docs.Where(x => !x.Hidden).ToList();

            // Writing the field rather than the property skips a refresh of the detail lists here;
            // setting the property below refreshes them once.
            _selectedDocument = null;
            DocumentList.Clear();
            foreach (var doc in docs)
            {
                doc.UpdateErrorSoIcon();
                DocumentList.Add(doc);
            }

            // With no earlier selection the last document is chosen; if the earlier document has
            // left the list, FirstOrDefault gives null and nothing is selected.
            SelectedDocument = id == null ? DocumentList.LastOrDefault() : DocumentList.FirstOrDefault(x => x.Id == id.Value);

            TopDocsTitle = string.Format(_topDocsTitleFormatS, DocumentList.Count, hiddenDocsCount);
            // The visibility depends on _folderKind, which may have just changed.
            OnPropertyChanged(nameof(ShowOnlySoDocsVisibility));
            RepeatDocSort?.Invoke();
        }

        public override void UpdateDocDetails()
        {
            if (SelectedDocument == null) return;

            // Reloads addressees and receipts for the cached original, then rebuilds from the
            // cache, so changed states move the document between folders.
            var cached = BaseDataList<ListOutAllSent, DocOut>.Instance.Data.FirstOrDefault(x => x.Id == SelectedDocument.Id);
            if (cached != null)
                BaseDataList<ListOutAllSent, DocOut>.Instance.UpdateAddrsAndReceipts(cached);

            RefreshDocuments(_folderKind);
        }

        public void Update()
        {
            RefreshDocuments(_folderKind);
        }

        public override async Task VerifySigAsync()
        {
            // Requires both SelectedFile and SelectedDocument to be set.
            await VerifySigInternalAsync(SelectedFile.Id, SelectedFile.IsnRefFile, SelectedDocument.Isn);
        }

        #region Methods

        private void RefreshAddresses()
        {
            AddresseeList.Clear();
            if (SelectedDocument?.AddresseeList != null)
            {
                // Only addressees in this folder's states are listed, so one document's addressees
                // can be spread across several folders.
                foreach (var item in SelectedDocument.AddresseeList.Where(IsInFolderState))
                    AddresseeList.Add(item);
            }

            SelectedAddressee = AddresseeList.FirstOrDefault();
            OnPropertyChanged(nameof(AddressesTitle));
            RepeatAddressSort?.Invoke();
        }

        private void RefreshFiles()
        {
            FilesList.Clear();
            if (SelectedDocument?.AttachedFileList != null)
            {
                foreach (var item in SelectedDocument.AttachedFileList)
                {
                    // Icons come from the shared per-extension cache, so the shell is asked once
                    // for each extension.
                    item.AssociatedIcon = IconManager.GetIcon(item.Name);
                    FilesList.Add(item);
                }
            }

            SelectedFile = FilesList.FirstOrDefault();
            // FilesTitle is assigned here, while the addressee and receipt titles are computed
            // getters that need an explicit change notification.
            FilesTitle = string.Format(_filesTitleFormat, FilesList.Count);
            RepeatFileSort?.Invoke();
        }

        private void RefreshReceipts()
        {
            ReceiptList.Clear();
            if (SelectedAddressee?.ReceiptList != null)
            {
                foreach (var item in SelectedAddressee.ReceiptList)
                    ReceiptList.Add(item);
            }

            SelectedReceipt = ReceiptList.FirstOrDefault();
            OnPropertyChanged(nameof(ReceiptTitle));
            RepeatRecieptSort?.Invoke();
        }

        private void HidePackets()
        {
            // Works on the checked rows (IsSelected), not on SelectedDocument; each row's flag is
            // toggled, so a mixed selection swaps states instead of hiding everything.
            var selectedDocs = DocumentList.Where(x => x.IsSelected).ToList();

            foreach (var doc in selectedDocs)
            {
                doc.Hidden = !doc.Hidden;
                // The flag is saved to the database and mirrored in the cache, so the rebuild
                // below sees it.
                Out_Message_Repository.Update_Hidden(LogicFolderKind.Out_AllSent, doc.Id, doc.Hidden);
                BaseDataList<ListOutAllSent, DocOut>.Instance.UpdateHiddenInBaseDataList(doc.Id, doc.Hidden);
            }

            RefreshDocuments(_folderKind);
            DialogFactory.ShowMessage("Готово", MelviliaMsgBoxFlags.None);
        }

        private void UnloadRequests(object selectedItems)
        {
            // The command parameter is the grid's selection; anything that is not an
            // IEnumerable<object> is ignored, and Cast throws when it is enumerated if an item is
            // not a Receipt_ViewModel.
            if (selectedItems is IEnumerable<object> items)
            {
                RequestUnloader.UnloadReceiptsCustom(SourceFolder.Исходящие, SelectedDocument.RegNum,
                    SelectedDocument.DocDate.ToShortDateString(), items.Cast<Receipt_ViewModel>());
            }
        }

        #endregion
    }
}
