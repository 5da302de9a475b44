/*
 * Drives the screen for the folder of outgoing documents waiting to be sent. It fills DocumentList
 * from the shared to-send data set. Each change of the selected document rebuilds the addressee
 * and file lists and starts a background check that sets the document's send flags and error text.
 * Text filters narrow the document and addressee views, and documents hidden by a filter lose
 * their selection. Commands sign files, show signatures, open the record card and send the
 * selected documents on a background task, with logging, then remove the sent documents. Init must
 * run before any check, because it creates the verifier.
 */
using SylaVia;
using GarbeVio;
using EdUpdater;
using DravoLio;
using SelleVex.Controller;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SELLEVEX.View.Windows;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    public sealed class Folder_1_Out_ToSend_ViewModel : BaseFolderOut
    {
        /// <summary>
        /// Static, so it is shared by every instance; it is raised after a send run has refreshed
        /// the list.
        /// </summary>
        public static Action DocSend;
        /// <summary>
        /// Sort callbacks set by the view; the view model calls them after it rebuilds the lists,
        /// and skips them when they are not set.
        /// </summary>
        public Action RepeatDocSort;
        public Action RepeatAddressesSort;
        public Action RepeatFilesSort;
        /// <summary>
        /// Called without a null check when a refresh finds no earlier selection, so it must be set
        /// before RefreshDocuments runs.
        /// </summary>
        public Action SelectFirst;
        /// <summary>
        /// Stays null until Init runs, and VerifyDocOutAsync depends on it.
        /// </summary>
        private DocOutVerifier _verifier;

        public ICommand SignRcsFilesCommand { get; }
        public ICommand OpenDocInSedCommand { get; }
        public ICommand SendDocumentCommand { get; }
        public ICommand CreateSigCommand { get; }

        private bool _isEnabled = true;
        private const string _documentsTitleFormat = "ДОКУМЕНТЫ [{0}]";
        private const string _addressesTitleFormat = "АДРЕСАТЫ [{0}]";
        /// <summary>
        /// The title fields start as the raw format strings; the constructor replaces them with a
        /// zero count.
        /// </summary>
        private string _documentsTitle = _documentsTitleFormat;
        private DocOut _selectedDocOut;
        private string _documentListFilter;
        private string _addressesTitle = _addressesTitleFormat;
        private Addressee _selectedAddressee;
        private string _addresseeListFilter;
        private FileOut _selectedFileOut;
        /// <summary>
        /// Set while RefreshDocuments rebuilds the lists, so that selection changes during the
        /// rebuild do not trigger the detail rebuild or the check.
        /// </summary>
        private bool _inRefresh;

        public Folder_1_Out_ToSend_ViewModel()
        {
            DocumentList = new System.Collections.ObjectModel.ObservableCollection<DocOut>();
            AddresseeList = new System.Collections.ObjectModel.ObservableCollection<Addressee>();
            FileOutList = new System.Collections.ObjectModel.ObservableCollection<FileOut>();

            DocumentsTitle = string.Format(_documentsTitleFormat, 0);
            AddressesTitle = string.Format(_addressesTitleFormat, 0);
            FilesTitle = string.Format(_filesTitleFormat, 0);

            // Each command can run only when a document is selected; the signature-viewing command
            // also needs a selected file that is signed.
            SignRcsFilesCommand = new EdRelayCommand(
                   async x => await SignRcsFilesAsync(),
                   x => _selectedDocOut != null);
            OpenDocInSedCommand = new EdRelayCommand(
                async x => await OpenDocInSedAsync(),
                x => _selectedDocOut != null);
            SendDocumentCommand = new EdRelayCommand(
                x => SendDocument(),
                x => _selectedDocOut != null);
            CreateSigCommand = new EdRelayCommand(
                async x => await CreateSigAsync(),
                x => SelectedFileOut != null);
            VerifySigCommand = new EdRelayCommand(
                async x => await VerifySigAsync(),
                x => SelectedFileOut != null && SelectedFileOut.IsSigned);
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        public string DocumentsTitle
        {
            get 
            { 
                return _documentsTitle; 
            }
            set
            {
                SetPropertyCustom(
                    ref _documentsTitle,
                    value);
            }
        }
        public DocOut SelectedDocOut
        {
            get 
            { 
                return _selectedDocOut; 
            }
            set 
            {
                SetPropertyCustom(
                    ref _selectedDocOut, 
                    value);             
            }
        }
        public string DocumentListFilter
        {
            get
            {
                return _documentListFilter;
            }

            set
            {
                SetPropertyCustom(
                   ref _documentListFilter,
                   value);

                // The filter is applied first, so that the detail lists shown next match the
                // narrowed view.
                ApplyDocumentListFilter();

                ShowDataBySelectedDocOut();
            }
        }

        private void ApplyDocumentListFilter()
        {
            var cvs = CollectionViewSource.GetDefaultView(DocumentList);
            // An empty filter shows every document; otherwise a document stays if its RegNum,
            // Contents or Signers contains the text, ignoring case.
            cvs.Filter = x => string.IsNullOrEmpty(DocumentListFilter) ||
                             ((((DocOut)x).RegNum.ContainsIgnoreCase(DocumentListFilter) ||
                               ((DocOut)x).Contents.ContainsIgnoreCase(DocumentListFilter)) ||
                              ((DocOut)x).Signers.ContainsIgnoreCase(DocumentListFilter));
            // Documents that are still visible are collected; every document outside this set is
            // then unchecked, so a send never includes hidden rows. If nothing is visible, every
            // selection is cleared.
            var cur = cvs.Cast<DocOut>().ToList();
            RemoveSelection(cur);

        }

        public string AddressesTitle
        {
            get 
            { 
                return _addressesTitle; 
            }
            set
            {
                SetPropertyCustom(
                    ref _addressesTitle,
                    value);             
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<Addressee> AddresseeList { get; set; }
        public Addressee SelectedAddressee
        {
            get 
            { 
                return _selectedAddressee; 
            }
            set
            {
                SetPropertyCustom(
                    ref _selectedAddressee, 
                    value);             
            }
        }
        public string AddresseeListFilter
        {
            get
            {
                return _addresseeListFilter;
            }

            set
            {
                SetPropertyCustom(
                   ref _addresseeListFilter,
                   value);

                ApplyAddresseeListFilter();
            }
        }

        private void ApplyAddresseeListFilter()
        {
            var cvs = CollectionViewSource.GetDefaultView(AddresseeList);
            // Matches on Name or SmdoCode, ignoring case; unlike the document filter, this one
            // clears no selection.
            cvs.Filter = adr => string.IsNullOrEmpty(AddresseeListFilter) ||
                             (((Addressee)adr).Name.ContainsIgnoreCase(AddresseeListFilter) ||
                               ((Addressee)adr).SmdoCode.ContainsIgnoreCase(AddresseeListFilter));
        }

        public System.Collections.ObjectModel.ObservableCollection<FileOut> FileOutList { get; set; }
        public FileOut SelectedFileOut
        {
            get 
            { 
                return _selectedFileOut; 
            }
            set
            {
                SetPropertyCustom(
                    ref _selectedFileOut, 
                    value); 
            }
        }

        public override void OnPropertyChanged([CallerMemberName] string callerMemberName = "")
        {
            base.OnPropertyChanged(callerMemberName);
            // Only a SelectedDocOut change triggers extra work: the detail lists are rebuilt, a
            // check starts without being awaited so that the UI does not wait, and the detail
            // lists are sorted again.
            switch (callerMemberName)
            {
                case nameof(SelectedDocOut):
                    if (_inRefresh) return;
                    ShowDataBySelectedDocOut();
                    Task.Run(async () => await VerifyDocOutAsync());
                    RepeatAddressesSort?.Invoke();
                    RepeatFilesSort?.Invoke();
                    break;
            }
        }

        public override void Init()
        {
            _verifier = new DocOutVerifier();
        }

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            _inRefresh = true;
            // Selected documents are remembered by Isn rather than by reference, because the list
            // is rebuilt from the shared data and the selection must carry over.
            var previousIds = DocumentList.Where(x => x.IsSelected).Select(x => x.Isn).ToArray();
            DocumentList.Clear();
            AddresseeList.Clear();
            FileOutList.Clear();

            if (LicenseChecker.Contains_SOBR)
            {
                foreach (var docOut in BaseDataList<ListOutToSend, DocOut>.Instance.Data)
                {
                    // With the SOBR license, any document addressed to an addressee with the
                    // FlagAdrIsSystemObr flag gets the file with this fixed name unchecked and
                    // locked, so that it cannot be ticked for sending.
                    if (docOut.AddresseeList.Any(x => x.FlagAdrIsSystemObr()))
                    {
                        foreach (var file in docOut.AttachedFileList)
                        {
                            if (file.Name.EqualsIgnoreCase("Результат рассмотрения обращения.txt"))
                            {
                                file.IsChecked = false;
                                file.FlagIsCheckEnabled = false;
                            }
                        }
                    }

                    DocumentList.Add(docOut);
                }
            }
            else
            {
                foreach (var docOut in BaseDataList<ListOutToSend, DocOut>.Instance.Data)
                {
                    DocumentList.Add(docOut);
                }
            }

            SetDocCount(DocumentList.Count);
            DocumentsTitle = string.Format(_documentsTitleFormat, DocumentList.Count);

            RepeatDocSort?.Invoke();
            RepeatAddressesSort?.Invoke();
            RepeatFilesSort?.Invoke();
            // Documents that were selected before and are still present are checked again; if none
            // were selected, the first row is selected instead.
            if (previousIds.Length > 0)
            {
                var docsToSelect = DocumentList.Where(x => previousIds.Contains(x.Isn)).ToArray();
                docsToSelect.ForEach(x => x.IsSelected = true);
            }
            else
            {
                SelectFirst.Invoke();
            }

            // The flag is cleared before the notification is raised, so the selection handler runs
            // exactly once for the final selection.
            _inRefresh = false;
            OnPropertyChanged(nameof(SelectedDocOut));
        }

        #region Private

        /// <summary>
        /// Both lists are cleared first, so a null selection leaves them empty. Items are ordered
        /// by ErrorText descending, which puts items with error text ahead of those with empty or
        /// null text.
        /// </summary>
        private void ShowDataBySelectedDocOut()
        {
            AddresseeList.Clear();
            FileOutList.Clear();

            if (SelectedDocOut == null) return;

            if (SelectedDocOut.AddresseeList != null)
            {
                foreach (var addressee in SelectedDocOut.AddresseeList.OrderByDescending(x => x.ErrorText))
                {
                    AddresseeList.Add(addressee);
                }
            }
            SelectedAddressee = AddresseeList.FirstOrDefault();
            // The titles count only checked items; for example, 4 addressees with 3 checked give
            // "АДРЕСАТЫ [3]".
            AddressesTitle = string.Format(_addressesTitleFormat, AddresseeList.Where(x => x.IsChecked).Count());

            if (SelectedDocOut.AttachedFileList != null)
            {
                foreach (var file in SelectedDocOut.AttachedFileList.OrderByDescending(x => x.ErrorText))
                {
                    // The icon is taken from the file name and stored on the file each time the
                    // list is rebuilt.
                    file.AssociatedIcon = IconManager.GetIcon(file.Name);
                    FileOutList.Add(file);
                }
            }
            SelectedFileOut = FileOutList.FirstOrDefault();
            FilesTitle = string.Format(_filesTitleFormat, FileOutList.Where(x => x.IsChecked).Count());
        }

        /// <summary>
        /// Only the currently selected document is checked. An empty ErrText clears the message;
        /// otherwise DocInfo and the indented error text are joined on a new line and trimmed.
        /// </summary>
        public async Task VerifyDocOutAsync()
        {
            var docOut = SelectedDocOut;
            if (docOut == null)
            {
                return;
            }
            CheckResultItem verifyResult = await _verifier.VerifyDocOutAsync(docOut);

            docOut.IsCanSend = verifyResult.IsCanSend;
            docOut.VerifyShowErrorIcon = verifyResult.ShowErrorIcon;
            docOut.VerifyErrorsMsg = string.IsNullOrEmpty(verifyResult.ErrText) ?
                                             string.Empty :
                                             (verifyResult.DocInfo + Environment.NewLine + "   " + verifyResult.ErrText).Trim();
            docOut.UpdateDocVerifyStatusIcon();
            docOut.VerifyAddressee();
        }

        private async Task SignRcsFilesAsync()
        {
            var selectedDocs = DocumentList.Where(item => item.IsSelected).ToArray();
            var dc = selectedDocs.Length;
            // Every file of every selected document is signed, not only the checked files. The
            // confirmation names the certificate holder and serial when a holder is set, and the
            // number of attribute certificates when there are any.
            var fc = selectedDocs.Sum(x => x.FileCount);
            var certInfo = String.Empty;

            if (!String.IsNullOrEmpty(SharedSettings.Current.CfsHolder))
                certInfo = $" сертификатом '{SharedSettings.Current.CfsHolder}' ({SharedSettings.Current.CfsSerial})";
            if (SharedSettings.Current.ACsForCfs?.FirstOrDefault() != null)
                certInfo = $"{certInfo}', атрибутных сертификатов будет добавлено - {SharedSettings.Current.ACsForCfs.Length}";

            if (GarbeVio.EdMessageBox.IsAgree($"Операция выполнит подписание всех файлов в {dc} РК {certInfo}.\r\n\r\nЖелаете продолжить?",
                                           "Запрос",
                                           MessageBoxIcon.Question))
            {
                // The UI is locked around the signing. Afterwards only the current document is
                // checked again, and the FileOutList notification refreshes the file bindings.
                MainWindow.Instance.ChangeUiForUpdateData(true);
                try
                {
                    await CryptoHelper.SignFilesInDocsAsync(selectedDocs);
                    await VerifyDocOutAsync();

                    OnPropertyChanged(nameof(FileOutList));
                }
                finally
                {
                    MainWindow.Instance.ChangeUiForUpdateData(false);
                }
            }
        }
        private async Task OpenDocInSedAsync()
        {
            await Hatiko.CurrentProvider.ViewRcAsync(SelectedDocOut.Isn, ViewRcKind.CardAndCabFromRc);
        }
        public async Task CreateSigAsync()
        {
            // Unlike SignRcsFilesAsync, this signs only the checked files of the current document;
            // with none checked it shows a hint and returns before locking the UI.
            var cfs = SelectedDocOut.AttachedFileList.Where(x => x.IsChecked).ToArray();
            if (cfs.Length == 0)
            {
                GarbeVio.EdMessageBox.ShowInfo("Отметьте галочкой файлы для подписания", "Информация");
                return;
            }

            MainWindow.Instance.ChangeUiForUpdateData(true);
            try
            {
                await CryptoHelper.SignSomeFilesAsync(SelectedDocOut, cfs);
                await VerifyDocOutAsync();

                OnPropertyChanged(nameof(FileOutList));
            }
            finally
            {
                MainWindow.Instance.ChangeUiForUpdateData(false);
            }
        }
        public async override Task VerifySigAsync()
        {
            MainWindow.Instance.ProgressBarView.SetText("Ожидайте...");
            MainWindow.Instance.ChangeUiForUpdateData(true);
            try
            {
                // Fetches the file's record and unloads its content to the temp folder. Each
                // Base64 signature is written to its own .p7s file, named with a new Guid so that
                // names do not collide, and the paths are then passed to the PKCS viewer.
                var files = await Hatiko.CurrentProvider.GetFileListAsync(SelectedDocOut.Isn, true);
                var file = files.FirstOrDefault(x => x.Isn == SelectedFileOut.IsnRefFile);
                var fPath = await Hatiko.CurrentProvider.UnloadFileAsync(SelectedDocOut.Isn, SelectedFileOut.IsnRefFile, SharedSettings.FolderTemp, true);
                var sigs = new string[file.Sigs.Length];

                for (int j = 0; j < file.Sigs.Length; j++)
                {
                    var sigBytesPath = Path.Combine(SharedSettings.FolderTemp, $"{Guid.NewGuid()}.p7s");
                    sigs[j] = sigBytesPath;
                    File.WriteAllBytes(sigBytesPath, Convert.FromBase64String(file.Sigs[j].Content));
                }

                VellaDor.CryptAPI.Avest.WindowHelper.ShowPkcsMessageInfo(MainWindow.Instance, fPath, file.DescriptFull, sigs, VellaDor.AvCmVerifySignFlag.DEFAULT);
            }
            catch (Exception ex)
            {
                // Any failure, including in the Base64 decoding or the file writes, is shown
                // through its root message; the finally block always restores the UI and the
                // progress text.
                GarbeVio.EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка");
            }
            finally
            {
                MainWindow.Instance.ChangeUiForUpdateData(false);
                MainWindow.Instance.ProgressBarView.RestoreText();
            }
        }
        private void SendDocument()
        {
            // The send runs on a thread-pool task, so changes to the bound IsEnabled property go
            // through the dispatcher. The finally block enables the screen again even after the
            // early returns.
            Task.Run(async () =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => { IsEnabled = false; });
                try
                {
                    var selectedDocs = DocumentList.Where(item => item.IsSelected).ToList();
                    if (selectedDocs.Count == 0) return;
                    // Nothing is sent when no document is selected or when either database is
                    // offline.
                    if (SharedVariables.MelviliaDbOffline || SharedVariables.SedDbOffline) return;

                    var sendedDocIsns = new List<int>();

                    UserSenderLogger.Instance.Write("\r\n", nameof(SendDocument));
                    UserSenderLogger.Instance.Write("===== Отправка - начало", nameof(SendDocument));
                    // RCSender adds the Isn of each sent document to sendedDocIsns, and the
                    // summary is derived from it; for example, 5 selected and 3 sent log "не
                    // отправлено - 2".
                    await RCSender.SendSelectedAsync(selectedDocs, sendedDocIsns);
                    UserSenderLogger.Instance.Write(
                        $"===== Отправка - конец: выделено документов к отправке - {selectedDocs.Count}; отправлено - {sendedDocIsns.Count}; не отправлено - {selectedDocs.Count - sendedDocIsns.Count}",
                        nameof(SendDocument));

                    if (RCSender.needUpdate)
                    {
                        UserSenderLogger.Instance.Write("Отправка - обновление списка документов в папке Для отправки  - начало", nameof(SendDocument));
                        // The list is changed on the UI thread, because DocumentList is bound to
                        // the view.
                        System.Windows.Application.Current.Dispatcher.Invoke(() => { UpdateSendedDocs(sendedDocIsns); });
                        DocSend?.Invoke();
                        UserSenderLogger.Instance.Write("Отправка - обновление списка документов в папке Для отправки - конец", nameof(SendDocument));
                    }
                }
                finally
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { IsEnabled = true; });
                }
            });
        }
        private void UpdateSendedDocs(List<int> isns)
        {
            // When ShowAllToSend is set, sent documents stay in the list. Otherwise each sent Isn
            // is removed, and an Isn that is not found is skipped.
            if (AppCommandArgs.ShowAllToSend) return;

            foreach (var isn in isns)
            {
                var doc = DocumentList.FirstOrDefault(x => x.Isn == isn);
                if (doc != null)
                    DocumentList.Remove(doc);
            }
            SetDocCount(DocumentList.Count);
        }

        /// <summary>
        /// Unchecks every document that is not in docs; a null list changes nothing.
        /// </summary>
        private void RemoveSelection(List<DocOut> docs)
        {
            if (docs != null)
            {
                var subsetA = DocumentList.Except(docs);
                foreach (var d in subsetA) d.IsSelected = false;
            }
        }

        /// <summary>
        /// Recounts the checked addressees with the same formula that ShowDataBySelectedDocOut
        /// uses.
        /// </summary>
        public void UpdateAddresseeTitle()
        {
            AddressesTitle = string.Format(_addressesTitleFormat, AddresseeList.Where(x => x.IsChecked).Count());
        }
        public void UpdateFilesTitle()
        {
            // Recounts the checked files in the same way as the addressee title above.
            FilesTitle = string.Format(_filesTitleFormat, FileOutList.Where(x => x.IsChecked).Count());
        }

        #endregion
    }
}
