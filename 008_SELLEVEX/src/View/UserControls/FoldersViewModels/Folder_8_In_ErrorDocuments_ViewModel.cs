/*
 * View model for a folder listing incoming documents whose delivery failed, with commands to
 * inspect them and send them back for processing. RefreshDocuments filters the shared cached DocIn
 * list by status, repeat flag, creation date and optionally the current user, fills DocumentList,
 * and keeps the selection across reloads. ProcessAgainAsync walks the selected items and hands
 * each to ReprocessItemAsync. That method loads the stored package JSON from the database, runs it
 * through the inbox processor, marks the document as reprocessed and reloads the folder. The
 * filter on _DocumentListICollView reads DocumentListFilter each time the view is refreshed.
 */
using VellaDor;
using GarbeVio;
using DravoLio;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using LinqKit;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    internal sealed class Folder_8_In_ErrorDocuments_ViewModel : BaseFolderInExtended
    {
        /// <summary>
        /// Starts false and is set after the first RefreshDocuments call, so the failed-documents
        /// warning appears at most once per instance.
        /// </summary>
        private bool _alertComplete;
        private ICommand processAgainCommand;

        public ICommand ProcessAgainCommand
        {
            get
            {
                // The command is created on first access and then reused. It can run whenever a
                // document is selected, and its parameter is treated as the collection of selected
                // rows.
                return processAgainCommand ?? (processAgainCommand = new EdRelayCommand(
                           async x => await ProcessAgainAsync(x),
                           x => SelectedDocument != null));
            }
        }

        public Folder_8_In_ErrorDocuments_ViewModel()
        {
            UpdateDocDetailsCommand = new EdRelayCommand(x => UpdateDocDetails(), x => (SelectedDocument != null));
            VerifySigCommand = new EdRelayCommand(async x => await VerifySigAsync(), x => (SelectedFile != null));
            DocumentList = new ObservableCollection<DocIn>();
            FileList = new ObservableCollection<In_File_ViewModel>();
            ReceiptList = new ObservableCollection<Receipt_ViewModel>();
            // The filter is attached to the default view of DocumentList, so it hides rows without
            // removing them from the collection.
            _DocumentListICollView = CollectionViewSource.GetDefaultView(DocumentList);
            _DocumentListICollView.Filter = x =>
            {
                // An empty filter shows every row. Otherwise a row stays visible if any of the
                // listed text fields, or the PackageId or MessageGuid string, contains the filter
                // text, ignoring case.
                if (String.IsNullOrEmpty(DocumentListFilter)) return true;
                return ((DocIn)x).Contents.ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).Author.ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).RegNumber.ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).SenderCode.ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).SenderName.ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).Confident.ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).PackageId.ToString().ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).MessageGuid.ToString().ContainsIgnoreCase(DocumentListFilter) ||
                       ((DocIn)x).RefusalReason.ContainsIgnoreCase(DocumentListFilter);
            };
        }

        public override void Init()
        {
        }

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            try
            {
                // The selected id is saved before the lists are cleared so that
                // TryRestoreSelectedLastSelected can reselect the same document after the reload.
                SaveSelectedItemId(SelectedDocument, _DocumentListICollView);
                DocumentList.Clear();
                FileList.Clear();
                ReceiptList.Clear();
                MessageType = string.Empty;
                FilesTitle = string.Format(_filesTitleFormat, 0);
                DocReceiptsTitle = string.Format("КВИТАНЦИИ [{0}]", 0);
                // The tracked period is negated to step back from today. For example, a setting of
                // 7 on the 10th gives a cutoff of the 3rd at midnight, and documents created
                // before that are excluded.
                int period = -SharedSettings.Current.TrackedPeriodIn;
                DateTime td =  DateTime.Now.Date.AddDays(period);

                // Only documents in status _02_Сб_Дост_Подтв that are not yet marked
                // Повторно_обработан and have a creation date on or after the cutoff are kept.
                ExpressionStarter<DocIn> _predicate = PredicateBuilder.New<DocIn>(x => x.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв && x.RepeatType != RepeatTypeKind.Повторно_обработан && x.CreateDate != null && x.CreateDate.Value >= td);
                if (TempUpdater.ShowOnlyCurrentUserRecords)
                {
                    // When the global flag is on, the predicate is narrowed with an AND to rows
                    // owned by the current user id.
                    _predicate = _predicate.And(x => x.UserIdMelvilia == SharedSettings.Current.UserId);
                }

                // The predicate is compiled and applied in memory to the cached Data list, not
                // sent to the database.
                var items = BaseDataList<ListInNotRegistered, DocIn>.Instance.Data.Where(_predicate.Compile()).ToList();

                foreach (var item in items)
                {
                    DocumentList.Add(item);
                }

                TopDocsTitle = string.Format(_topDocsTitleFormat, DocumentList.Count);
                SetDocCount(items.Count());

                
            }
            catch (Exception ea)
            {
                // Any failure while loading is shown as its root message. The selection restore
                // and the one-time warning below still run.
                DialogFactory.ShowMessage(ea.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }

            SelectedDocument = TryRestoreSelectedLastSelected(DocumentList, _DocumentListICollView);

            if (!_alertComplete)
            {
                // The bad-document count comes from the data list itself, not from the filtered
                // items above, so it does not depend on the user or date filter.
                int countErr = BaseDataList<ListInNotRegistered, DocIn>.Instance.GetBadCount();
                if(countErr>0)
                {
                    DialogFactory.ShowMessage($"ВНИМАНИЕ!!! В папке Входящие / Сбойные пакеты / Документы есть сбойные документы ({countErr}), " +
                        "полученные за последние 7 дней.\r\nВыполните отправку этих документов на повторную обработку. В случае повторного получения " +
                        "этих документов в папке Входящие / Сбойные пакеты / Документы обратитесь за консультацией по данному вопросу в ООО \"Сервисный центр\" по" +
                        " тел. (8000) 000-00-00.", MelviliaMsgBoxFlags.Warning);
                }


                _alertComplete = true;
            }
        }

        protected override void SaveSelectedItemBeforeFiltration()
        {
            SaveSelectedItemIdBeforeFiltration(SelectedDocument, _DocumentListICollView);
        }

        protected override void TryRestoreLastSelectedItemAfterFiltration()
        {
            SelectedDocument = TryRestoreSelectedIdAfterFiltration(DocumentList, _DocumentListICollView);
        }

        private async Task ProcessAgainAsync(object e)
        {
            // Anything other than an ObservableCollection<object> leaves the method without doing
            // anything.
            var list = e as ObservableCollection<object>;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Each selected entry is handled on its own. Non-DocIn entries are skipped,
                    // and an exception for one document is logged and shown as a notification
                    // without stopping the rest.
                    var item = list[i] as DocIn;
                    {
                        if (item != null)
                        {
                            try
                            {
                                // Missing registration number, date, sender name or code are
                                // replaced with readable placeholders, so the log line is always
                                // complete.
                                string regNumber = string.IsNullOrEmpty(item.RegNumber) ? "не получен" : item.RegNumber;
                                string regDate = (item.Regdate?.ToShortDateString()) ?? "дата не получена";
                                string senderName = (string.IsNullOrEmpty(item.SenderName)) ? "название не получено" : item.SenderName;
                                string senderCode = (string.IsNullOrEmpty(item.SenderCode)) ? "код СМДО не получен" : item.SenderCode;

                                string log_item = $"Повторная обработка пакета {item.PackageId} со сбойным документом № {regNumber} от {regDate}, отправитель {senderName}({senderCode})";
                                TraceLogger.Instance.Write(log_item);

                                // The Checkiner scope wraps the whole awaited reprocessing of this
                                // record and is disposed after it finishes or throws.
                                using (new Checkiner(CheckinOperationType._70_повтор_сб_док, CheckinTargetType.ID_записи_в_БД_ИПО, item.Id))
                                {
                                    await ReprocessItemAsync(item);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.Instance.Write($"Повторная обработка пакета: {ex.GetRootMessage()}");
                                Notificator.ShowNotify(NotificationType.Error, $"Повторная обработка пакета: {ex.GetRootMessage()}");
                            }
                        }
                    }
                }
            }
        }

        private async Task ReprocessItemAsync(DocIn item)
        {
            // Statuses are compared by their order, so any status past _02_Сб_Дост_Подтв means the
            // document has moved on and is refused with a warning.
            if (item.Status > IncomingDocumentStatus._02_Сб_Дост_Подтв)
            {
                TraceLogger.Instance.Write($"Результат обработки: Статус документа изменился и не позволяет выполнить повторную обработку.");
                DialogFactory.ShowMessage($"Статус документа изменился и не позволяет выполнить повторную обработку." +
                    $"Для обновления данных в ИПО нажмите кнопку \"Обновить (F5)\".", MelviliaMsgBoxFlags.Warning);
                return;
            }

            // A status below _02_Сб_Дост_Подтв falls through both checks and returns without any
            // message.
            if (item.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв)
            {
                using (var db = new MelviliaDatabaseContext())
                {

                    // Exactly one matching request record is required. Zero or two or more are
                    // each reported and stop processing, because the package body is taken from
                    // that single record's response.
                    var ur = db.UserRequests.Where(x => x.MelviliaDocumentId == item.Id && x.PackageId == item.PackageId && x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу).ToList();
                    if (ur.Count == 0)
                    {
                        TraceLogger.Instance.Write($"Результат обработки: В БД ИПО не найдены сведения о пакете с документом. Повторная обработка пакета не выполнена.");
                        DialogFactory.ShowMessage("В БД ИПО не найдены сведения о пакете с документом. Повторная обработка пакета не выполнена.", MelviliaMsgBoxFlags.Warning);
                        return;
                    }
                    if (ur.Count >= 2)
                    {
                        TraceLogger.Instance.Write($"Результат обработки: В БД ИПО найдено задвоение сведений о пакете с документом. Повторная обработка пакета не выполнена.");
                        DialogFactory.ShowMessage("В БД ИПО найдено задвоение сведений о пакете с документом. Повторная обработка пакета не выполнена.", MelviliaMsgBoxFlags.Warning);
                        return;
                    }
                    var responseJson = ur.FirstOrDefault()?.Response?.Data;

                    // An empty or missing response body cannot be reprocessed, so the user is told
                    // and nothing is changed.
                    if (string.IsNullOrEmpty(responseJson))
                    {
                        var msg = $"Не найдено тело пакета {item.PackageId}. Повторная обработка пакета не выполнена.";
                        DialogFactory.ShowMessage(msg, MelviliaMsgBoxFlags.Error);

                        return;
                    }

                    try
                    {
                        // Errors raised by the deserialization itself reach the outer catch.
                        // Errors raised during processing are caught by the inner one, and each
                        // shows its own message prefix.
                        var responseObj = JsonConvert.DeserializeObject<IncomePackage>(responseJson);

                        try
                        {
                            // This re-checks the repeat flag on the in-memory item so a document
                            // already marked reprocessed is not processed a second time.
                            if (item.RepeatType != RepeatTypeKind.Повторно_обработан)
                            {
                                await BaseInboxProcessor<DocFromAddresseProcessor>.Instance.ProcessFailedAsync(responseObj, responseJson, Guid.Empty, false, true, item.Id);
                                // The document is marked reprocessed only after ProcessFailedAsync
                                // returns normally. If it throws, the flag stays unchanged and the
                                // item can be retried.
                                In_Message_Repository.Update_RepeatStatus(item.Id, RepeatTypeKind.Повторно_обработан);
                                // The updater runs for all logical folders before the folder
                                // reload, so RefreshDocuments reads refreshed data.
                                await Updater.StartAsync(LogicFolderKind.All);
                                RefreshDocuments(FolderKinds._110_InToRegister);
                                RefreshDocuments(FolderKinds._120_InRegistered);
                                RefreshDocuments(FolderKinds._130_InRefusedDelivery);
                                RefreshDocuments(FolderKinds._150_InErrorDocuments);
                            }
                            else DialogFactory.ShowMessage($"Документ с Id: {item.Id} уже обработан повторно", MelviliaMsgBoxFlags.Error);
                        }
                        catch (Exception e)
                        {
                            var ex = e;
                            // Only the top-level exception message is shown here, unlike the root
                            // message used elsewhere.
                            DialogFactory.ShowMessage("Ошибка при повторном разборе: " + ex.Message, MelviliaMsgBoxFlags.Error);
                        }
                    }
                    catch (Exception e)
                    {
                        var ex = e;
                        DialogFactory.ShowMessage("Ошибка при десериализации пакета: " + ex.Message, MelviliaMsgBoxFlags.Error);
                    }

                }
            }
        }

        public override void UpdateDocDetails()
        {
            // First throws if the selected id is no longer in DocumentList. The command guard only
            // ensures that a document is selected.
            var doc = DocumentList.First(x => x.Id == SelectedDocument.Id);
            BaseDataList<ListInNotRegistered, DocIn>.Instance.UpdateAddrsAndReceipts(doc);
            SelectedDocument = doc;
            // A change notification for ReceiptList is raised so bindings pick up receipts loaded
            // by UpdateAddrsAndReceipts.
            OnPropertyChanged("ReceiptList");
        }
    }
}
