/*
 * Lists incoming receipts whose processing failed and lets the user send them for repeat
 * processing. The constructor wires two commands, both enabled only while an item is selected, and
 * a text filter on the default collection view over ErrorReceipts. RefreshDocuments refills
 * ErrorReceipts from the shared BaseDataList cache, optionally limited to the current user, and
 * restores the previous selection through base class helpers. RepeatProcessingAsync passes the
 * chosen items one by one to ReprocessReceiptAsync, which checks the database, hands the stored
 * package data to PackageProcessor and reports an outcome, then starts an update of this folder.
 * UpdateDocDetails reloads addresses and receipts for the selected item.
 */
using GarbeVio;
using DravoLio;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    /// <summary>
    /// Папка: 9. Необработанные квитанции к ИД
    /// </summary>
    public sealed class Folder_9_In_ErrorReceipts_ViewModel : BaseLogicFolder
    {

        /// <summary>
        /// Backing field for SelectedErrorRecept; while it is null, both commands report that they
        /// cannot execute.
        /// </summary>
        private In_Receipt_Error_ViewModel _SelectedErrorRecept;

        public Folder_9_In_ErrorReceipts_ViewModel()
        {
            // The repeat command's parameter is expected to be the collection of selected rows,
            // not SelectedErrorRecept, so several receipts can be reprocessed at once.
            RepeatProcessingCommand = new EdRelayCommand(async (x) => await RepeatProcessingAsync(x), (x) => SelectedErrorRecept != null);
            UpdateDocDetailsCommand = new EdRelayCommand((x) => UpdateDocDetails(), (x) => SelectedErrorRecept != null);

            ErrorReceipts = new ObservableCollection<In_Receipt_Error_ViewModel>();

            // The filter is set on this view rather than on the collection, so ErrorReceipts
            // itself always holds every loaded item and its count ignores the text filter.
            _DocumentListICollView = CollectionViewSource.GetDefaultView(ErrorReceipts);

            // A null or empty filter shows everything; otherwise an item passes if any of the
            // eight fields contains the text, ignoring case, e.g. filter "12" keeps a receipt with
            // PackageId 3120. The casts assume the view holds only In_Receipt_Error_ViewModel
            // items.
            _DocumentListICollView.Filter = (x) => string.IsNullOrEmpty(DocumentListFilter) ||
                                                   (((In_Receipt_Error_ViewModel)x).PackageId.ToString().ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).SenderCode.ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).SenderName.ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).RegNumber.ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).Reason.ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).ErrorCodeStr.ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).AckResult.ContainsIgnoreCase(DocumentListFilter) ||
                                                     ((In_Receipt_Error_ViewModel)x).ReceiptGuid.ContainsIgnoreCase(DocumentListFilter));
        }

        /// <summary>
        /// The view and its filter are tied to the instance created in the constructor, which
        /// RefreshDocuments clears and refills in place.
        /// </summary>
        public ObservableCollection<In_Receipt_Error_ViewModel> ErrorReceipts { get; set; }

        public In_Receipt_Error_ViewModel SelectedErrorRecept
        {
            get { return _SelectedErrorRecept; }
            set { SetPropertyCustom(ref _SelectedErrorRecept, value); }
        }

        public ICommand RepeatProcessingCommand { get; }

        /// <summary>
        /// Nothing to set up here; the constructor and RefreshDocuments do all the work.
        /// </summary>
        public override void Init()
        {
        }

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            // The selected item's id must be saved before Clear removes the item; it is restored
            // after the refill.
            SaveSelectedItemId(SelectedErrorRecept, _DocumentListICollView);

            ErrorReceipts.Clear();
            // Starting the predicate with true means every cached item passes when no condition is
            // added.
            var predicate = LinqKit.PredicateBuilder.New<In_Receipt_Error_ViewModel>(true);

            if (TempUpdater.ShowOnlyCurrentUserRecords)
            {
                // Optional restriction to rows whose UserIdStream matches the signed-in user's id.
                predicate = predicate.And(x => x.UserIdStream == SharedSettings.Current.UserId);
            }

            // The compiled predicate filters the in-memory cached Data, not a database query, so
            // it reflects whatever the cache last loaded.
            var list = BaseDataList<ListInErrorReceipts, In_Receipt_Error_ViewModel>.Instance.Data.Where(predicate.Compile()).ToList();
            foreach (In_Receipt_Error_ViewModel item in list)
            {
                ErrorReceipts.Add(item);
            }

            int errorReceiptsCountOwn = 0;
            if (TempUpdater.ShowOnlyCurrentUserRecords)
            {
                errorReceiptsCountOwn = BaseDataList<ListInErrorReceipts, In_Receipt_Error_ViewModel>.Instance.Data.Count(x => x.UserIdStream == SharedSettings.Current.UserId);
            }

            // Title and count use the refilled collection, i.e. after the user restriction but
            // before the text filter: with 10 cached items, 4 of them the user's and the option
            // on, the title shows [4].
            TopAcksTitle = $"КВИТАНЦИИ [{ErrorReceipts.Count}]";
            SetDocCount(ErrorReceipts.Count);
            SelectedErrorRecept = TryRestoreSelectedLastSelected(ErrorReceipts, _DocumentListICollView);
        }

        /// <summary>
        /// Called by the base class before the filter is reapplied, paired with the restore below.
        /// </summary>
        protected override void SaveSelectedItemBeforeFiltration()
        {
            SaveSelectedItemIdBeforeFiltration(SelectedErrorRecept, _DocumentListICollView);
        }

        /// <summary>
        /// Restores the saved selection once filtering has finished, using ErrorReceipts and the
        /// view.
        /// </summary>
        protected override void TryRestoreLastSelectedItemAfterFiltration()
        {
            SelectedErrorRecept = TryRestoreSelectedIdAfterFiltration(ErrorReceipts, _DocumentListICollView);
        }

        /// <summary>
        /// Anything other than an ObservableCollection&lt;object&gt;, including null, makes the
        /// method do nothing, not even refresh. A single item shows a dialog for each outcome;
        /// several items run silently and end with one summary dialog.
        /// </summary>
        public async Task RepeatProcessingAsync(object e)
        {
            var objects = e as ObservableCollection<object>;
            if (objects != null)
            {
                if (objects.Count == 1)
                {
                    In_Receipt_Error_ViewModel rec = (In_Receipt_Error_ViewModel)objects[0];
                    await ReprocessReceiptAsync(rec, true);
                }
                else
                {
                    // Tally of per-item results for the summary; every ReceiptReprocessResult
                    // value returned by ReprocessReceiptAsync lands in one of these three.
                    ushort operationNotApplied = 0;
                    ushort receiptFailed = 0;
                    ushort receiptGood = 0;

                    // Each receipt is awaited before the next starts, so database checks and
                    // processor calls never overlap.
                    foreach (In_Receipt_Error_ViewModel rec in objects)
                    {
                        ReceiptReprocessResult res = await ReprocessReceiptAsync(rec, false);
                        switch (res)
                        {
                            case ReceiptReprocessResult.OperationNotApplied:
                                operationNotApplied++;
                                break;
                            case ReceiptReprocessResult.ReceiptFailed:
                                receiptFailed++;
                                break;
                            case ReceiptReprocessResult.ReceiptGood:
                                receiptGood++;
                                break;
                        }
                    }

                    var infos = new System.Collections.Generic.List<string>();
                    var jsons = new System.Collections.Generic.Dictionary<string, string>();

                    infos.Add($"Выбрано для обработки: {objects.Count}");
                    infos.Add($"Выбрано квитанций для повторной обработки: {objects.Count}");
                    infos.Add($"Операция не применима для квитанций: {operationNotApplied}");
                    infos.Add($"Квитанции повторно отнесены к сбойным: {receiptFailed}");
                    infos.Add($"Квитанции повторно обработаны успешно: {receiptGood}");
                    infos.Add($"Подробности выполнения повторной обработки смотрите в файле TraceLog.txt");
                    DialogFactory.ShowMessage($"Отправка на повторную обработку:\r\n{string.Join("\r\n", infos)}.");
                }
                // The folder is updated after both the single and the batch path, whatever the
                // outcome, so receipts whose status changed leave or stay in the list.
                await Updater.StartAsync(LogicFolderKind.In_ErrorReceipts);
            }
        }

        /// <summary>
        /// Returns OperationNotApplied when the receipt is no longer failed, its package data is
        /// missing or duplicated, or anything throws; otherwise it returns the processor's verdict.
        /// showMsg only controls dialogs; trace log entries are written either way.
        /// </summary>
        async Task<ReceiptReprocessResult> ReprocessReceiptAsync(In_Receipt_Error_ViewModel rec, bool showMsg)
        {
            // Placeholder texts keep the trace log line readable when number, date, sender name or
            // code are missing.
            var regNumber = string.IsNullOrEmpty(rec.RegNumber) ? "не определен" : rec.RegNumber;
            var regDate = !rec.Regdate.HasValue ? "дата не определена" : rec.Regdate.Value.ToShortDateString();
            var senderName = string.IsNullOrEmpty(rec.SenderName) ? "название не определено" : rec.SenderName;
            var senderCode = string.IsNullOrEmpty(rec.SenderCode) ? "код СМДО не определен" : rec.SenderCode;
            LoggerBase<TraceLogger>.Instance.Write($"Повторная обработка пакета {rec.PackageId} со сбойной квитанцией к документу №{regNumber} от {regDate}, отправитель {senderName} {senderCode}", "ReprocessReceiptAsync");

            try
            {
                // Wraps all database work for record rec.Id; the using blocks dispose the
                // Checkiner and context on every return path, including exceptions.
                using (var checkiner = new Checkiner(CheckinOperationType._90_повтор_сб_квит, CheckinTargetType.ID_записи_в_БД_ИПО, rec.Id))
                {
                    using (var ctx = new MelviliaDatabaseContext(null))
                    {
                        // If any receipt row for this package is no longer failed, reprocessing is
                        // refused; e.g. a package with one failed and one non-failed row returns
                        // OperationNotApplied.
                        if (ctx.In_Receipts.Any(x => x.PackageId == rec.PackageId && x.IsFailed == false))
                        {
                            LoggerBase<TraceLogger>.Instance.Write($"Квитанция уже не является сбойной, повторная обработка невозможна.", "ReprocessReceiptAsync");
                            if (showMsg) DialogFactory.ShowMessage($"Квитанция уже не является сбойной, повторная обработка невозможна. Для обновления данных в ИПО нажмите кнопку 'Обновить (F5)'");
                            return ReceiptReprocessResult.OperationNotApplied;
                        }

                        // Selects error-free user request rows of request type 400 for the package
                        // that carry non-empty response data, projecting only the package id and
                        // that data.
                        var data = ctx.UserRequests.Where(x => x.PackageId == rec.PackageId && x.IsError == 0 && ((int)x.RequestTYPE) == 400 && x.Response != null && !string.IsNullOrEmpty(x.Response.Data))
                                                   .Select(x => new { x.PackageId, x.Response.Data });
                        // Materialized so the count can be checked: zero rows leave nothing to
                        // reprocess, more than one is ambiguous, so only exactly one row proceeds.
                        var datas = data.ToArray();

                        if (datas.Length == 0)
                        {
                            if (showMsg) DialogFactory.ShowMessage($"Результат обработки: В БД ИПО не найдены сведения о пакете с квитанцией. Повторная обработка пакета не выполнена.");
                            return ReceiptReprocessResult.OperationNotApplied;
                        }
                        else if (datas.Length > 1)
                        {
                            LoggerBase<TraceLogger>.Instance.Write($"В БД ИПО найдено задвоение сведений о пакете с квитанцией. Повторная обработка пакета не выполнена.", "ReprocessReceiptAsync");
                            if (showMsg) DialogFactory.ShowMessage($"В БД ИПО найдено задвоение сведений о пакете с квитанцией. Повторная обработка пакета не выполнена.");
                            return ReceiptReprocessResult.OperationNotApplied;
                        }
                        else
                        {
                            // The stored response data is processed again; false means the receipt
                            // is again classed as failed, true means it was processed without
                            // errors.
                            var isProcessed = await PackageProcessor.RepeatErrorReceiptAsync(datas[0].PackageId, datas[0].Data);
                            if (!isProcessed)
                            {
                                LoggerBase<TraceLogger>.Instance.Write($"Повторная обработка пакета выполнена: квитанция отнесена к сбойным.", "ReprocessReceiptAsync");
                                if (showMsg) DialogFactory.ShowMessage("Повторная обработка пакета выполнена: квитанция отнесена к сбойным.");
                                return ReceiptReprocessResult.ReceiptFailed;
                            }
                            else
                            {
                                LoggerBase<TraceLogger>.Instance.Write($"Повторная обработка пакета выполнена: квитанция обработана без ошибок.", "ReprocessReceiptAsync");
                                if (showMsg) DialogFactory.ShowMessage("Повторная обработка пакета выполнена успешно: квитанция обработана без ошибок.");
                                return ReceiptReprocessResult.ReceiptGood;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The root exception message is logged and shown as an error notification even in
                // batch mode, since showMsg is not consulted here.
                LoggerBase<TraceLogger>.Instance.Write($"Повторная обработка квитанции: {ex.GetRootMessage()}", "ReprocessReceiptAsync");
                Notificator.ShowNotify(SelleVex.UI.MessageBox.NotificationType.Error, $"Повторная обработка квитанции: {ex.GetRootMessage()}");
                return ReceiptReprocessResult.OperationNotApplied;
            }
        }

        /// <summary>
        /// The selected item must also be present in ErrorReceipts, otherwise First throws; the
        /// command's CanExecute only guarantees the selection is not null.
        /// </summary>
        public override void UpdateDocDetails()
        {
            var selectedErrorRecept = ErrorReceipts.First(x => x.Id == SelectedErrorRecept.Id);
            BaseDataList<ListInErrorReceipts, In_Receipt_Error_ViewModel>.Instance.UpdateAddrsAndReceipts(selectedErrorRecept);
            // Change notification is raised explicitly as well, so bindings re-read the refreshed
            // details even though the selected instance is the same.
            SelectedErrorRecept = selectedErrorRecept;
            OnPropertyChanged(nameof(SelectedErrorRecept));
            EdMessageBox.ShowInfo("Данные обновлены.", "Информация");
        }
    }
}
