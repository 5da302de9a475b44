/*
 * Shows incoming documents refused at delivery or at registration, taken from the
 * BaseDataList<ListInNotRegistered, DocIn> store, and lets a user queue a refused package to be
 * received again. RefreshDocuments maps the folder kind to a document status and keeps documents
 * created within the tracked period. It then splits them by IsOais and fills the document, file
 * and receipt lists from one group. RepeatFib looks up the source package guid in the database
 * behind GetMelviliaConStr, asks the user to confirm, and hands the guid to PackageProcessor's
 * reprocessing set. The selection is saved before each rebuild and restored after it, even when
 * the rebuild fails.
 */
using DravoLio;
using System;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Input;
using GarbeVio;
using SELLEVEX.View.Windows;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using static SelleVex.UI.MessageBox.MelviliaMsgBoxButtonSet;
using static SelleVex.UI.MessageBox.MelviliaMsgBoxButtonsState;
using static SelleVex.UI.MessageBox.MelviliaMsgBoxFlags;
using PackageToReprocessing = SelleVex.Controller.PackageProcessor;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    internal sealed class Folder_7_In_Refused_ViewModel : BaseFolderInExtended
    {
        ICommand _RepeatFibCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards. It is enabled only while a
        /// document is selected, which RepeatFib relies on when it reads SelectedDocument.
        /// </summary>
        public ICommand RepeatFibCommand
        {
            get
            {
                if (_RepeatFibCommand == null)
                    _RepeatFibCommand = new EdRelayCommand(x => RepeatFib(), x => SelectedDocument != null);
                return _RepeatFibCommand;
            }
        }

        public Folder_7_In_Refused_ViewModel()
        {
            UpdateDocDetailsCommand = new EdRelayCommand(x => UpdateDocDetails(), x => SelectedDocument != null);
            VerifySigCommand = new EdRelayCommand(async x => await VerifySigAsync(), x => SelectedFile != null);
            DocumentList = new System.Collections.ObjectModel.ObservableCollection<DocIn>();
            FileList = new System.Collections.ObjectModel.ObservableCollection<In_File_ViewModel>();
            ReceiptList = new System.Collections.ObjectModel.ObservableCollection<Receipt_ViewModel>();
            _DocumentListICollView = System.Windows.Data.CollectionViewSource.GetDefaultView(DocumentList);
            // An empty filter shows all rows. Otherwise a row stays when any listed field,
            // PackageId and MessageGuid as text included, contains the text through
            // ContainsIgnoreCase.
            _DocumentListICollView.Filter = x => string.IsNullOrEmpty(DocumentListFilter) || ((((DocIn)x).SenderCode.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).SenderName.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).RegNumber.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).Contents.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).Confident.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).PackageId.ToString().ContainsIgnoreCase(DocumentListFilter)) || ((DocIn)x).MessageGuid.ToString().ContainsIgnoreCase(DocumentListFilter));
        }

        public override void Init()
        {
        }

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            // The selection is saved before DocumentList is cleared, so the call at the end can
            // reselect the same document.
            SaveSelectedItemId(SelectedDocument, _DocumentListICollView);
            FileList.Clear();
            ReceiptList.Clear();
            MessageType = string.Empty;
            FilesTitle = string.Format(_filesTitleFormat, 0);
            DocReceiptsTitle = $"КВИТАНЦИИ [{0}]";
            bool isAp = TempUpdater.ShowAP;
            try
            {
                // Any folder kind other than _140_InRefusedRegistration falls back to the
                // refused-delivery status.
                var status = IncomingDocumentStatus._30_RefusedDelivery;
                if (folderKind == FolderKinds._130_InRefusedDelivery)
                    status = IncomingDocumentStatus._30_RefusedDelivery;
                if (folderKind == FolderKinds._140_InRefusedRegistration)
                    status = IncomingDocumentStatus._40_RefusedRegistration;


                DocumentList.Clear();
                // The window starts at midnight. With TrackedPeriodIn set to 7, it starts at the
                // beginning of the day one week back, and that day is included by the >= test.
                DateTime fromDate = DateTime.Now.Date.AddDays(-SharedSettings.Current.TrackedPeriodIn);
                var localDocList = BaseDataList<ListInNotRegistered, DocIn>.Instance.Data.
                    Where(x => x.Status == status && x.CreateDate >= fromDate).ToList();

                // Both are deferred queries over the already materialized localDocList, so each
                // foreach or Count below re-runs the IsOais test.
                var localFolderOldDocs = localDocList.Where(x => !x.IsOais);
                var localFolderOaisDocs = localDocList.Where(x => x.IsOais);

                // The OAIS group is shown only for the refused-delivery folder with ShowAP on;
                // refused registration always shows the non-OAIS group.
                if (isAp && folderKind == FolderKinds._130_InRefusedDelivery)
                {
                    foreach (var d in localFolderOaisDocs)
                    {
                        if (d.IsOais)
                        {
                            if (TempUpdater.ShowOnlyCurrentUserRecords)
                            {
                                if (d.UserIdMelvilia == SharedSettings.Current.UserId)
                                {
                                    DocumentList.Add(d);
                                }
                            }
                            else
                            {
                                DocumentList.Add(d);
                            }

                            // Files and receipts are taken from every document in the group,
                            // whether or not the user-only option added that document to
                            // DocumentList.
                            foreach (In_File_ViewModel f in d.AttachedFileList)
                            {
                                FileList.Add(f);
                            }

                            foreach (Receipt_ViewModel r in d.ReceiptList)
                            {
                                ReceiptList.Add(r);
                            }
                        }
                    }

                    // Hidden documents are counted within the shown group only, narrowed to the
                    // current user when the user-only option is on, and the title shows this count
                    // beside the listed count.
                    int countHidden = TempUpdater.ShowOnlyCurrentUserRecords ?
                        localFolderOaisDocs.Count(x => x.HiddenLevel == HiddenLevelKind.Скрытый && x.UserIdMelvilia == SharedSettings.Current.UserId) :
                        localFolderOaisDocs.Count(x => x.HiddenLevel == HiddenLevelKind.Скрытый);
                    TopDocsTitle = string.Format(_topDocsTitleFormat, DocumentList.Count, countHidden);
                }
                else
                {
                    foreach (var d in localFolderOldDocs)
                    {
                        if (TempUpdater.ShowOnlyCurrentUserRecords)
                        {
                            if (d.UserIdMelvilia == SharedSettings.Current.UserId)
                            {
                                DocumentList.Add(d);
                            }
                        }
                        else
                        {
                            DocumentList.Add(d);
                        }

                        foreach (In_File_ViewModel f in d.AttachedFileList)
                        {
                            FileList.Add(f);
                        }

                        foreach (Receipt_ViewModel r in d.ReceiptList)
                        {
                            ReceiptList.Add(r);
                        }
                    }

                    int countHidden = TempUpdater.ShowOnlyCurrentUserRecords
                        ? localFolderOldDocs.Count(x =>
                            x.HiddenLevel == HiddenLevelKind.Скрытый && x.UserIdMelvilia == SharedSettings.Current.UserId)
                        : localFolderOldDocs.Count(x => x.HiddenLevel == HiddenLevelKind.Скрытый);
                    TopDocsTitle = string.Format(_topDocsTitleFormat, DocumentList.Count, countHidden);
                }


                // Both group sizes are reported only for the refused-delivery folder under the
                // licence flag; otherwise only the non-OAIS size is.
                if (LicenseChecker.Contains_OAIS_ANY && folderKind == FolderKinds._130_InRefusedDelivery)
                    SetDocCount(localFolderOldDocs.Count(), localFolderOaisDocs.Count());
                else
                    SetDocCount(localFolderOldDocs.Count());

            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog and not rethrown, so the selection restore below
                // still runs on whatever DocumentList holds.
                DialogFactory.ShowMessage(ex.GetRootMessage(), Error);
            }

            SelectedDocument = this.TryRestoreSelectedLastSelected(DocumentList, _DocumentListICollView);
        }

        void RepeatFib()
        {
            // When CheckCanReprocess returns false, nothing happens and nothing is logged.
            if (PackagesAdministrationWindow_ViewModel.CheckCanReprocess())
            {
                try
                {
                    TraceLogger.Instance.Write($"Отправка пакета '{SelectedDocument.PackageId}' на повторное получение из папки 'Отказано в регистрации'...", nameof(RepeatFib));

                    // The document is looked up again in the store by Id, so PackageId comes from
                    // the stored document rather than from the list item.
                    DocIn localSelectedDoc = BaseDataList<ListInNotRegistered, DocIn>.Instance.Data.FirstOrDefault(x => x.Id == SelectedDocument.Id);


                    TraceLogger.Instance.Write("Поиск исходного пакета...", nameof(RepeatFib));

                    string packageGuid = null;
                    string melviliaConStr = SharedSettings.Current.GetMelviliaConStr();

                    using (OleDbConnection conn = new OleDbConnection(melviliaConStr))
                    {
                        conn.Open();
                        // OleDb binds "?" placeholders by position, so the name given to
                        // AddWithValue does not matter; PackageId is passed as text.
                        OleDbCommand cmd = new OleDbCommand("select id, response_Id from users_requests where PackageId=? and requestType=400", conn);
                        cmd.Parameters.AddWithValue("?", $"{localSelectedDoc.PackageId}");
                        string dataId = null;

                        using (OleDbDataReader dataReader = cmd.ExecuteReader())
                        {
                            // Rows are read until the first one with a non-empty response_Id. If
                            // none has one, dataId stays null and the second query never runs.
                            while (dataReader.Read())
                            {
                                dataId = Convert.ToString(dataReader["response_Id"]);
                                if (!string.IsNullOrEmpty(dataId))
                                {
                                    break;
                                }
                            }
                            dataReader.Close();
                        }
                        if (!string.IsNullOrEmpty(dataId))
                        {

                            cmd = new OleDbCommand($"select data from users_requests_data where id={dataId}", conn);
                            // ExecuteScalar returns the first column of the first row.
                            // Convert.ToString turns a null or DBNull result into an empty string,
                            // which the check below treats as not found.
                            var data = cmd.ExecuteScalar();

                            packageGuid = Convert.ToString(data);
                        }
                    }
                    if (!string.IsNullOrEmpty(packageGuid))
                    {

                        TraceLogger.Instance.Write($"Исходный пакет найден, исх. №{SelectedDocument.RegNumber} от №{SelectedDocument.Regdate?.ToShortDateString()}", nameof(RepeatFib));



                        // The package is queued only after the user answers Yes; answering No
                        // changes nothing and writes no log entry.
                        bool result = DialogFactory.ShowDialog($"Отправить пакет с идентификатором {localSelectedDoc.PackageId} на повторное получение?", YesNo, Warning);

                        if (result)
                        {
                            // The membership check keeps the same guid from being queued twice and
                            // reports the repeat to the user instead.
                            if (!PackageToReprocessing.reprocessingPackages.Contains(packageGuid))
                            {
                                PackageToReprocessing.AddForReprocessing(packageGuid);
                                DialogFactory.ShowMessage("Отправка документа на повторное получение выполнена успешно. Повторное получение документа будет выполнено в течение 5 мин. при следующем получении входящих документов.", Warning);
                                TraceLogger.Instance.Write($"Пользователь #{SharedSettings.Current.UserId} отправил пакет {localSelectedDoc.PackageId} на повторное получение", nameof(RepeatFib));
                            }
                            else
                            {
                                DialogFactory.ShowMessage("Документ уже отправлен на повторное получение.", Warning);
                                TraceLogger.Instance.Write("Документ уже отправлен на повторное получение", nameof(RepeatFib));
                            }
                        }
                    }
                    else
                        TraceLogger.Instance.Write("Исходный пакет не найден", nameof(RepeatFib));

                }
                catch (Exception ex)
                {
                    // Failures from the lookup or the queueing are both logged and shown, and the
                    // method returns without queueing anything.
                    TraceLogger.Instance.Write("Отправка пакета на повторное получение: " + ex.GetRootMessage(), nameof(RepeatFib));
                    DialogFactory.ShowMessage(ex.GetRootMessage(), Error);
                }

            }
        }

        public override void UpdateDocDetails()
        {
            // First throws if the selected Id is no longer in DocumentList; details are then
            // reloaded from the not-registered store.
            DocIn localDocIn = DocumentList.First(x => x.Id == SelectedDocument.Id);
            BaseDataList<ListInNotRegistered, DocIn>.Instance.UpdateAddrsAndReceipts(localDocIn);
            SelectedDocument = localDocIn;
            OnPropertyChanged(nameof(ReceiptList));
        }
    }
}
