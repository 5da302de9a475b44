/*
 * Backs a folder view of sent outgoing documents. RefreshDocuments clones the items of the shared
 * ListOutAllSent data list into a private list, narrows it by the TempUpdater settings, and
 * restores the previous selection by Id. The DocsOutAllSend getter applies the text filter on
 * every read, so the stored list never holds filter results. Selecting a document rebuilds its
 * addressee and file lists, and selecting an addressee rebuilds its receipts; after a rebuild the
 * matching Repeat…Sort callback runs if one is set. Hiding flips the Hidden flag in the
 * repository, on the local clone and in the shared list.
 */
#region

using GarbeVio;
using DravoLio;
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
using System.Windows.Input;

#endregion

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    public sealed class Folder_3_Out_AllSent_ViewModel : BaseFolderOut, IUpdate
    {
        /// <summary>
        /// Holds the clones after ApplySettings; the text filter is never applied to this list
        /// itself.
        /// </summary>
        private List<DocOut> _docsOutAllSend { get; set; } = new List<DocOut>();
        /// <summary>
        /// Sort callbacks assigned from outside; each is called with ?. so leaving one null only
        /// skips the re-sort after a list rebuild.
        /// </summary>
        public Action RepeatDocSort;
        public Action RepeatAddressSort;
        public Action RepeatFileSort;
        public Action RepeatRecieptSort;
        private string _docsFilter = string.Empty;
        private DocOut _selectedDocOut;
        private Addressee _selectedAddressee;
        private FileOut _SelectedFile;
        private Receipt_ViewModel _SelectedReceipt;
        private string _addresseeFilter = string.Empty;

        /// <summary>
        /// Each command's can-execute predicate requires the selection its action reads: hiding and
        /// detail refresh need a document, unloading a receipt, and signature checking a file.
        /// </summary>
        public Folder_3_Out_AllSent_ViewModel()
        {
            _addresseeList = new List<Addressee>();
            FilesList = new ObservableCollection<FileOut>();
            ReceiptList = new ObservableCollection<Receipt_ViewModel>();

            HidePacketCommand = new EdRelayCommand(x => HidePackets(),
                                                   x => SelectedDocOut != null);

            UpdateDocDetailsCommand = new EdRelayCommand(x => UpdateDocDetails(),
                                                         x => SelectedDocOut != null);

            UnloadRequestsCommand = new EdRelayCommand(x => UnloadRequests(x),
                                                       x => SelectedReceipt != null);

            VerifySigCommand = new EdRelayCommand(async x => await VerifySigAsync(), x => SelectedFile != null);
        }

        public ICommand HidePacketCommand { get; }

        public ICommand UnloadRequestsCommand { get; }

        /// <summary>
        /// Builds a new filtered list on every read, so raising PropertyChanged for this name is
        /// enough to make bindings re-query it.
        /// </summary>
        public List<DocOut> DocsOutAllSend
        {
            get { return ApplyFilter(_docsOutAllSend); }
        }

        /// <summary>
        /// An empty or whitespace filter passes every item. Otherwise sent documents (SendDate set)
        /// match on RegNum, Contents, PackageId, Guid, the send date text or MessageTypeName.
        /// Unsent ones match only on RegNum, Contents or MessageTypeName, and null fields there are
        /// skipped. Example: filter "12" keeps a document whose RegNum is "A-120".
        /// </summary>
        private List<DocOut> ApplyFilter(List<DocOut> docs)
        {
            List<DocOut> result = new List<DocOut>(); //work copy
            foreach (var item in docs)
            {
                //01 - Docs filter
                if (string.IsNullOrWhiteSpace(DocsFilter))
                {
                    result.Add(item);
                    continue;
                }

                if (item.SendDate.HasValue)
                {
                    if (item.RegNum.ContainsIgnoreCase(DocsFilter) ||
                        item.Contents.ContainsIgnoreCase(DocsFilter) ||
                        item.PackageId.ContainsIgnoreCase(DocsFilter) ||
                        item.Guid.ContainsIgnoreCase(DocsFilter) ||
                        (item.SendDate.HasValue && item.SendDate.Value.ToString().ContainsIgnoreCase(DocsFilter)) ||
                        item.MessageTypeName.ContainsIgnoreCase(DocsFilter.ToLower()))
                    {
                        result.Add(item);
                    }
                }
                else if ((item.RegNum != null && item.RegNum.ToLower().Contains(DocsFilter.ToLower())) ||
                    (item.Contents != null && item.Contents.ToLower().Contains(DocsFilter.ToLower())) ||
                    (item.MessageTypeName != null && item.MessageTypeName.ToLower().Contains(DocsFilter.ToLower())))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Works on a new list, so the caller's list is not altered, although the items are shared.
        /// The three steps narrow in order. Step 03 always keeps exactly one side: IsOais documents
        /// when ShowAP is on, the rest when it is off.
        /// </summary>
        private List<DocOut> ApplySettings(List<DocOut> docs)
        {
            List<DocOut> result = new List<DocOut>(docs);

            //01
            if (TempUpdater.ShowOnlyCurrentUserRecords)
                result = result.Where(x => x.UserIdMelvilia == SharedSettings.Current.UserId).ToList();
            //02
            if (!TempUpdater.ShowHD)
                result = result.Where(x => !x.Hidden).ToList();

            //03
            if (TempUpdater.ShowAP)
                result = result.Where(x => x.IsOais).ToList();
            else
                result = result.Where(x => !x.IsOais).ToList();

            // Error icons are refreshed only for documents that survive the settings.
            result.ForEach(x => x.UpdateErrorSoIcon());
            return result;
        }

        public string DocumentsTitle
        {
            // Both counts are recomputed on each read, and neither depends on DocsFilter.
            get => $"ДОКУМЕНТЫ[{_docsCount}] СКРЫТЫЕ[{_hiddenDocsCount}]";
        }

        public string AddressesTitle
        {
            get =>
                SelectedDocOut == null ? "АДРЕСАТЫ [0]" : $"АДРЕСАТЫ [{AddresseeList.Count}]";
        }

        public override string FilesTitle
        {
            get =>
                SelectedDocOut == null ? "ФАЙЛЫ [0]" : string.Format(_filesTitleFormat, FilesList.Count);
        }

        public string ReceiptTitle
        {
            get =>
                SelectedDocOut == null ? "КВИТАНЦИИ [0]" : $"КВИТАНЦИИ [{ReceiptList.Count}]";
        }


        /// <summary>
        /// Repeats the ApplySettings filters instead of taking the list size, because HidePackets
        /// can flip Hidden on items already in the list. With ShowHD off, a newly hidden item drops
        /// out of this count at once.
        /// </summary>
        private string _docsCount
        {
            get
            {
                var docs = new List<DocOut>(_docsOutAllSend);

                if (TempUpdater.ShowOnlyCurrentUserRecords)
                    docs = docs.Where(x => x.UserIdMelvilia == SharedSettings.Current.UserId).ToList();
                if (!TempUpdater.ShowHD)
                    docs = docs.Where(x => !x.Hidden).ToList();

                if (TempUpdater.ShowAP)
                    docs = docs.Where(x => x.IsOais).ToList();
                else
                    docs = docs.Where(x => !x.IsOais).ToList();

                return docs.Count.ToString();
            }
        }

        /// <summary>
        /// Counts hidden documents on the same OAIS side the settings select, limited to the
        /// current user when ShowOnlyCurrentUserRecords is on.
        /// </summary>
        private string _hiddenDocsCount
        {
            get
            {
                var docs = TempUpdater.ShowAP ? 
                    _docsOutAllSend.Where(x => x.IsOais).ToList() :
                    _docsOutAllSend.Where(x => !x.IsOais).ToList();

                return TempUpdater.ShowOnlyCurrentUserRecords
                    ? docs
                        .Count(x => x.Hidden & x.UserIdMelvilia == SharedSettings.Current.UserId).ToString()
                    : docs
                        .Count(x => x.Hidden).ToString();
            }
        }

        /// <summary>
        /// Rebuilds the working list from the shared data, then tries to restore the selection. If
        /// the previously selected Id no longer survives the settings, FirstOrDefault yields null
        /// and the detail panes stay empty. With no previous selection, the last document is
        /// chosen.
        /// </summary>
        public override void RefreshDocuments(FolderKinds folderKind)
        {
            // Captured before clearing, since the Id is the only link to the old selection.
            var id = SelectedDocOut?.Id;

            _docsOutAllSend.Clear();

            // The two predicates are exact negations, so each shared item is counted once. An item
            // with any addressee whose SmdoCode passes the "AP" prefix or "Orgoais" check is
            // counted as oais, and the rest as non-oais.
            var nonOais = BaseDataList<ListOutAllSent, DocOut>.Instance.Data.Where(x =>
                    !x.AddresseeList.Any(y => y.SmdoCode.StartsWithIgnoreCase("AP")) &&
                    !x.AddresseeList.Any(y => y.SmdoCode.EqualsIgnoreCase("Orgoais"))).Count();

            var oais = BaseDataList<ListOutAllSent, DocOut>.Instance.Data.Where(x =>
                x.AddresseeList.Any(y => y.SmdoCode.StartsWithIgnoreCase("AP")) ||
                x.AddresseeList.Any(y => y.SmdoCode.EqualsIgnoreCase("Orgoais"))).Count();

            // The oais count is reported only when that license flag is set.
            if (LicenseChecker.Contains_OAIS_ANY)
                SetDocCount(nonOais, oais);
            else SetDocCount(nonOais);

            foreach (var item in BaseDataList<ListOutAllSent, DocOut>.Instance.Data)
            {
                // Items are added through Clone rather than by reference, so HidePackets writes
                // Hidden to the shared list separately.
                _docsOutAllSend.Add((DocOut)item.Clone());
            }

            // Clearing first runs the setter, which empties the addressee and file lists before
            // the list is replaced.
            SelectedDocOut = null;
            _docsOutAllSend = ApplySettings(_docsOutAllSend);

            if (id == null)
                SelectedDocOut = _docsOutAllSend.LastOrDefault();
            else
                SelectedDocOut = _docsOutAllSend.FirstOrDefault(x => x.Id == id.Value);

            OnPropertyChanged("DocsOutAllSend");
            OnPropertyChanged("DocumentsTitle");
        }

        /// <summary>
        /// Requires at least one IsSelected document in the working list, or First throws. The
        /// shared list reloads that document's addressees and receipts before it is reselected and
        /// its addressees are rebuilt.
        /// </summary>
        public override void UpdateDocDetails()
        {
            // Фиксируется только 1 док в любой момент.
            var docOut = _docsOutAllSend.First(x => x.IsSelected);

            BaseDataList<ListOutAllSent, DocOut>.Instance.UpdateAddrsAndReceipts(docOut);

            SelectedDocOut = docOut;
            RefreshAddresses();

            OnPropertyChanged("SelectedDocOut");
            OnPropertyChanged("AddresseeList");
            OnPropertyChanged("ReceiptList");
        }

        #region Documents
        /// <summary>
        /// Notifying DocsOutAllSend makes the getter rerun ApplyFilter with the new text.
        /// </summary>
        public string DocsFilter
        {
            get { return _docsFilter; }
            set
            {
                _docsFilter = value;
                OnPropertyChanged("DocsFilter");
                OnPropertyChanged("DocsOutAllSend");
            }
        }
        #endregion




        #region Addresses
        /// <summary>
        /// AddresseeList filters on read; the setter only notifies and re-sorts.
        /// </summary>
        public string AddresseeFilter
        {
            get { return _addresseeFilter; }
            set
            {
                _addresseeFilter = value;
                OnPropertyChanged("AddresseeFilter");
                OnPropertyChanged("AddresseeList");
                RepeatAddressSort?.Invoke();
            }
        }

        /// <summary>
        /// Every assignment rebuilds addressees and files and refreshes the three pane titles,
        /// including the null assignment in RefreshDocuments.
        /// </summary>
        public DocOut SelectedDocOut
        {
            get { return _selectedDocOut; }
            set
            {
                SetPropertyCustom(ref _selectedDocOut, value, "SelectedDocOut");
                RefreshAddresses();
                RefreshFiles();
                OnPropertyChanged("AddressesTitle");
                OnPropertyChanged("FilesTitle");
                OnPropertyChanged("ReceiptTitle");
            }
        }

        private List<Addressee> _addresseeList { get; set; }

        /// <summary>
        /// Null while no document is selected. Otherwise it matches case-insensitive substrings in
        /// Name or SmdoCode; for example, filter "min" keeps the name "Ministry".
        /// </summary>
        public List<Addressee> AddresseeList
        {
            get
            {
                if (SelectedDocOut != null)
                    return _addresseeList.Where(x => x.Name.ToLower().Contains(AddresseeFilter.ToLower()) ||
                                                            x.SmdoCode.ToLower().Contains(
                                                                AddresseeFilter.ToLower())).ToList();

                return null;
            }
        }

        /// <summary>
        /// Changing the addressee reloads the receipt pane from that addressee's receipts.
        /// </summary>
        public Addressee SelectedAddressee
        {
            get { return _selectedAddressee; }
            set
            {
                SetPropertyCustom(ref _selectedAddressee, value, "SelectedAddressee");
                RefreshReceipts();
            }
        }
        #endregion

        #region Files
        public ObservableCollection<FileOut> FilesList { get; set; }

        public FileOut SelectedFile
        {
            get { return _SelectedFile; }
            set { SetPropertyCustom(ref _SelectedFile, value, "SelectedFile"); }
        }

        #endregion

        #region Receipts
        public ObservableCollection<Receipt_ViewModel> ReceiptList { get; set; }

        public Receipt_ViewModel SelectedReceipt
        {
            get => _SelectedReceipt;
            set => SetPropertyCustom(ref _SelectedReceipt, value, "SelectedReceipt");
        }
        #endregion

        #region Methods
        /// <summary>
        /// With no document or no addressee list, the backing list stays empty and is still
        /// announced, but no re-sort runs.
        /// </summary>
        private void RefreshAddresses()
        {
            _addresseeList.Clear();

            if (SelectedDocOut?.AddresseeList == null)
            {
                OnPropertyChanged("AddresseeList");
                return;
            }

            foreach (var item in SelectedDocOut.AddresseeList)
            {
                _addresseeList.Add(item);
            }

            OnPropertyChanged("AddresseeList");
            RepeatAddressSort?.Invoke();
        }

        /// <summary>
        /// Each file gets an icon derived from its name. The first file is selected so that
        /// VerifySigCommand becomes available.
        /// </summary>
        private void RefreshFiles()
        {
            FilesList.Clear();

            if (SelectedDocOut?.AttachedFileList == null)
                return;

            foreach (var item in SelectedDocOut.AttachedFileList)
            {
                item.AssociatedIcon = IconManager.GetIcon(item.Name);
                FilesList.Add(item);
            }

            SelectedFile = FilesList.FirstOrDefault();
            RepeatFileSort?.Invoke();
        }

        /// <summary>
        /// A receipt becomes Ожидаем only when a request exists for its PackageId with a matching
        /// MelviliaDocId and type _430…, and that request's IsError equals Положительный_ответ. In
        /// every other case, including no such request, it is Создана.
        /// </summary>
        private void RefreshReceipts()
        {
            ReceiptList.Clear();

            if (SelectedAddressee?.ReceiptList == null) return;

            foreach (var item in SelectedAddressee.ReceiptList)
            {
                var request = UserRequestRepository.GetByPackageId(item.PackageId)
                    .FirstOrDefault(x => x.MelviliaDocId == item.Id &&
                                         x.RequestType == RequestKind._430_подтверждение_получения_одного_пакета);

                if (request != null)
                {
                    item.SentStatus = request.IsError == RequestStatus.Положительный_ответ
                        ? SentStatusKind.Ожидаем
                        : SentStatusKind.Создана;
                }
                else
                {
                    item.SentStatus = SentStatusKind.Создана;
                }

                ReceiptList.Add(item);
            }

            OnPropertyChanged("ReceiptTitle");
            RepeatRecieptSort?.Invoke();
        }
        #endregion

        #region hide or unhide
        /// <summary>
        /// Works only on selected documents that pass the current text filter, and flips each one
        /// separately. Example: one hidden and one visible document selected swap states rather
        /// than both becoming hidden. The list is not passed back through ApplySettings, so a newly
        /// hidden document stays visible until the next RefreshDocuments.
        /// </summary>
        private void HidePackets()
        {
            var selectedDocs = DocsOutAllSend.Where(x => x.IsSelected).ToList();

            foreach (var doc in selectedDocs)
            {
                if (doc.Hidden)
                {
                    Out_Message_Repository.Update_Hidden(LogicFolderKind.Out_AllSent, doc.Id, false);
                    doc.Hidden = false;
                }
                else
                {
                    Out_Message_Repository.Update_Hidden(LogicFolderKind.Out_AllSent, doc.Id, true);
                    doc.Hidden = true;
                }

                // Keeps the shared list in step so the next refresh clones the new flag.
                BaseDataList<ListOutAllSent, DocOut>.Instance.UpdateHiddenInBaseDataList(doc.Id, doc.Hidden);
            }

            OnPropertyChanged("DocsOutAllSend");
            OnPropertyChanged("DocumentsTitle");

            RepeatDocSort?.Invoke();
            DialogFactory.ShowMessage("Готово", MelviliaMsgBoxFlags.None);
        }
        #endregion

        #region Unload requests
        /// <summary>
        /// Runs only when the command parameter is an IEnumerable&lt;object&gt;. Cast is deferred,
        /// so an element that is not a Receipt_ViewModel fails only when the unloader enumerates
        /// it. The selected document's RegNum and short date are passed along.
        /// </summary>
        private void UnloadRequests(object selectedItems)
        {
            if (selectedItems is IEnumerable<object> items)
            {
                var cast = items.Cast<Receipt_ViewModel>();
                RequestUnloader.UnloadReceiptsCustom(SourceFolder.Исходящие, SelectedDocOut.RegNum,
                    SelectedDocOut.DocDate.ToShortDateString(), cast);
            }
        }
        #endregion


        /// <summary>
        /// Called through IUpdate to reload the folder with the sent-folder kind.
        /// </summary>
        public void Update()
        {
            RefreshDocuments(FolderKinds._030_OutAllSent);
        }

        /// <summary>
        /// Reads SelectedFile and SelectedDocOut directly; VerifySigCommand only runs when a file
        /// is selected.
        /// </summary>
        public override async Task VerifySigAsync()
        {
            await VerifySigInternalAsync(SelectedFile.Id, SelectedFile.IsnRefFile, SelectedDocOut.Isn);
        }
    }
}
