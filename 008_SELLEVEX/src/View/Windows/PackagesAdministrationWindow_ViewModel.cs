/*
 * View model of the packages administration window. Three jobs:
 * - the incoming packages kept in the IPO database (documents and receipts) of a period or with a
 *   text in their identifiers; the selected one (SelectedPoc) opens its requests and can be sent to be
 *   received again: its stored package is processed anew at the next receiving
 *   (PackageProcessor.AddForReprocessing), which only the workstation that receives packages may do
 *   (CheckCanReprocess);
 * - manual cleanup of the database: the packages created before a date (Cleaner in user mode), deleted
 *   on request and stoppable;
 * - the history of cleanups (DATA_CLEANING).
 * The filter of the package list is kept for the session (SaveParams).
 */
using DravoLio;
using GarbeVio;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// View model of the packages administration window. It runs the database searches,
    /// reprocessing and cleanup, and toggles IsBusy around each long operation to disable the
    /// commands.
    /// </summary>
    internal sealed class PackagesAdministrationWindow_ViewModel : BaseWindowViewModel
    {
        #region Параметры окна на время сеанса
        /// <summary>
        /// These fields are static, so they outlive the window. SaveParams fills them, and Init
        /// restores them when the window is opened again in the same session.
        /// </summary>
        private static int _savedFilterKind;
        private static DateTime? _savedDateFrom;
        private static DateTime? _savedDateTo;
        private static string _savedSearchText;
        #endregion

        private int _filterKind;
        /// <summary>
        /// By default the search covers the last seven days up to today.
        /// </summary>
        private DateTime _dateFrom = DateTime.Today.AddDays(-7);
        private DateTime _dateTo = DateTime.Today;
        private string _searchText = string.Empty;
        private SimpleMelviliaPackage _selectedPoc;
        private DateTime _clearOldData_BeginDate = DateTime.Today.AddMonths(-1);
        private DateTime _clearOldData_EndDate = DateTime.Today.AddMonths(-1);
        private bool _isBusy;
        private string _statusText = string.Empty;
        /// <summary>
        /// This is non-null only while DeletePackagesAsync runs, which enables StopDeleteCommand
        /// only during a deletion.
        /// </summary>
        private CancellationTokenSource _deleteTokenSource;
        /// <summary>
        /// Set by the last FindPackagesToDeleteAsync. DeletePackagesCommand stays disabled until a
        /// search has created it.
        /// </summary>
        private Cleaner _cleaner;

        public PackagesAdministrationWindow_ViewModel()
        {
            Packages = new ObservableCollection<SimpleMelviliaPackage>();
            PackagesToDelete = new ObservableCollection<PackageToDeleteVM>();
            DelReportItems = new ObservableCollection<DelReportItem>();

            FindPackagesCommand = new EdRelayCommand(async x => await FindPackagesAsync(), x => !IsBusy);
            ReprocessCommand = new EdRelayCommand(async x => await ReprocessAsync(), x => SelectedPoc != null && !IsBusy);
            FindPackagesToDeleteCommand = new EdRelayCommand(async x => await FindPackagesToDeleteAsync(), x => !IsBusy);
            DeletePackagesCommand = new EdRelayCommand(async x => await DeletePackagesAsync(), x => _cleaner != null && PackagesToDelete.Count > 0 && !IsBusy);
            StopDeleteCommand = new EdRelayCommand(x => _deleteTokenSource?.Cancel(), x => _deleteTokenSource != null);
        }

        #region Commands
        public ICommand FindPackagesCommand { get; }
        public ICommand ReprocessCommand { get; }
        public ICommand FindPackagesToDeleteCommand { get; }
        public ICommand DeletePackagesCommand { get; }
        public ICommand StopDeleteCommand { get; }
        #endregion

        #region Пакеты в БД ИПО

        public ObservableCollection<SimpleMelviliaPackage> Packages { get; }

        /// <summary>
        /// Вид отбора: 0 - за период и по тексту, 1 - все
        /// </summary>
        public int FilterKind
        {
            get => _filterKind;
            set => SetPropertyCustom(ref _filterKind, value);
        }

        public DateTime DateFrom
        {
            get => _dateFrom;
            set => SetPropertyCustom(ref _dateFrom, value);
        }

        public DateTime DateTo
        {
            get => _dateTo;
            set => SetPropertyCustom(ref _dateTo, value);
        }

        /// <summary>
        /// Часть идентификатора пакета, msg_id или рег. номера отправителя
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => SetPropertyCustom(ref _searchText, value);
        }

        public SimpleMelviliaPackage SelectedPoc
        {
            get => _selectedPoc;
            set => SetPropertyCustom(ref _selectedPoc, value);
        }

        #endregion

        #region Очистка

        /// <summary>
        /// Самая ранняя дата данных в БД ИПО (задаёт окно при открытии вкладки)
        /// </summary>
        public DateTime ClearOldData_BeginDate
        {
            get => _clearOldData_BeginDate;
            set => SetPropertyCustom(ref _clearOldData_BeginDate, value);
        }

        /// <summary>
        /// Удаляются пакеты, созданные ранее этой даты
        /// </summary>
        public DateTime ClearOldData_EndDate
        {
            get => _clearOldData_EndDate;
            set => SetPropertyCustom(ref _clearOldData_EndDate, value);
        }

        public ObservableCollection<PackageToDeleteVM> PackagesToDelete { get; }

        public ObservableCollection<DelReportItem> DelReportItems { get; }

        #endregion

        public bool IsBusy
        {
            get => _isBusy;
            set => SetPropertyCustom(ref _isBusy, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => SetPropertyCustom(ref _statusText, value);
        }

        public override void Init()
        {
            WindowTitle = "Администрирование пакетов";
            // _savedDateFrom gets a value only in SaveParams, so its presence means the window was
            // opened and saved before.
            if (_savedDateFrom.HasValue)
            {
                FilterKind = _savedFilterKind;
                DateFrom = _savedDateFrom.Value;
                DateTo = _savedDateTo ?? DateTime.Today;
                SearchText = _savedSearchText;
            }

            // The event is subscribed through the type, so it keeps this view model reachable
            // until Unsub is called when the window closes.
            SharedVariables.OnNewPackagesReceived += SharedVariables_OnNewPackagesReceived;
        }

        public void SaveParams()
        {
            _savedFilterKind = FilterKind;
            _savedDateFrom = DateFrom;
            _savedDateTo = DateTo;
            _savedSearchText = SearchText;
        }

        public void Unsub()
        {
            SharedVariables.OnNewPackagesReceived -= SharedVariables_OnNewPackagesReceived;
            // Closing the window also requests cancellation of a running deletion.
            _deleteTokenSource?.Cancel();
        }

        private void SharedVariables_OnNewPackagesReceived(object sender, EventArgs e)
        {
            // Only an already filled list is searched again, so new packages do not start a first
            // search by themselves. The call is marshalled to the UI thread because Packages is
            // bound to the view.
            if (Packages.Count > 0)
                Application.Current?.Dispatcher.Invoke(async () => await FindPackagesAsync());
        }

        /// <summary>
        /// Повторное получение пакетов выполняет только рабочее место, получающее пакеты
        /// </summary>
        public static bool CheckCanReprocess()
        {
            if (SharedVariables.CanRepeat)
                return true;

            // The name of the receiving user is added to the message when it is known.
            DialogFactory.ShowMessage("Повторное получение пакета возможно только на рабочем месте, выполняющем получение пакетов" +
                                      (string.IsNullOrEmpty(SharedVariables.WhoLoading) ? "." : $": пользователь {SharedVariables.WhoLoading}."),
                                      MelviliaMsgBoxFlags.Warning);
            return false;
        }

        private async Task FindPackagesAsync()
        {
            IsBusy = true;
            try
            {
                // Any FilterKind other than 0 ignores both the period and the text.
                bool all = FilterKind != 0;
                DateTime from = DateFrom.Date;
                // The upper bound is exclusive midnight after DateTo, so the whole last day is
                // included. For example, DateFrom on the 1st and DateTo on the 3rd give
                // CREATE_DATE >= 1st 00:00 and < 4th 00:00.
                DateTime to = DateTo.Date.AddDays(1);
                string text = SearchText?.Trim() ?? string.Empty;
                // A null or blank search text means no text filter.
                bool noText = all || text.Length == 0;

                var list = new List<SimpleMelviliaPackage>();
                using (var db = new MelviliaDatabaseContext())
                {
                    // The all and noText flags are evaluated inside the query expressions, so one
                    // query covers every filter combination. The projection counts files in the
                    // database without loading them.
                    var docs = await db.In_Messages.AsNoTracking()
                        .Where(x => all || (x.CREATE_DATE >= from && x.CREATE_DATE < to))
                        .Where(x => noText || x.PackageId.Contains(text) || x.MessageGuid.Contains(text) || x.Reg_Number.Contains(text))
                        .Select(x => new { x.Id, x.PackageId, x.CREATE_DATE, x.Status, x.MessageGuid, x.Reg_Number, x.Regdate, FilesCnt = x.Files.Count() })
                        .ToListAsync();
                    foreach (var d in docs)
                        list.Add(new SimpleMelviliaPackage(PackageTypeKind.Документ, d.Id, d.PackageId, d.CREATE_DATE ?? default)
                        {
                            MsgStatus = d.Status,
                            MsgId = d.MessageGuid,
                            OutRegNum = d.Reg_Number,
                            OutRegDat = d.Regdate,
                            FilesCnt = d.FilesCnt
                        });

                    // Receipts use the same period and text rules, matching on their own id, GUID
                    // and registration number columns.
                    var receipts = await db.In_Receipts.AsNoTracking()
                        .Where(x => all || (x.CREATE_DATE >= from && x.CREATE_DATE < to))
                        .Where(x => noText || x.PackageId.Contains(text) || x.RECEIPT_GUID.Contains(text) || x.REG_NUMBER.Contains(text))
                        .Select(x => new { x.Id, x.PackageId, x.CREATE_DATE, x.IsFailed, x.RECEIPT_GUID, x.REG_NUMBER, x.REGDATE })
                        .ToListAsync();
                    foreach (var r in receipts)
                        list.Add(new SimpleMelviliaPackage(PackageTypeKind.КвитанцияАдресата, r.Id, r.PackageId, r.CREATE_DATE ?? default)
                        {
                            AckIsFailed = r.IsFailed,
                            MsgId = r.RECEIPT_GUID,
                            OutRegNum = r.REG_NUMBER,
                            OutRegDat = r.REGDATE
                        });
                }

                Packages.Clear();
                // Documents and receipts are merged into one list, newest first, and the newest
                // package is preselected, or null when nothing was found.
                foreach (var p in list.OrderByDescending(x => x.CreateDate))
                    Packages.Add(p);
                SelectedPoc = Packages.FirstOrDefault();
                StatusText = $"Найдено пакетов: {Packages.Count}";
            }
            catch (Exception ex)
            {
                DialogFactory.ShowMessage("Ошибка при поиске пакетов: " + ex.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ReprocessAsync()
        {
            if (!CheckCanReprocess())
                return;

            // Повторно разбирается исходный пакет, полученный от маршрутизатора (ответ на запрос получения пакета)
            string packageId = SelectedPoc.PackageId;
            string packageJson;
            // Reprocessing needs the raw JSON of the package as the router returned it: the
            // response data of the type 400 request for this package id. The first such response
            // is taken.
            using (var db = new MelviliaDatabaseContext())
                packageJson = await db.UserRequests.AsNoTracking()
                    .Where(x => x.PackageId == packageId && x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу && x.Response != null)
                    .Select(x => x.Response.Data)
                    .FirstOrDefaultAsync();

            if (string.IsNullOrEmpty(packageJson))
            {
                DialogFactory.ShowMessage($"В БД ИПО не найден исходный пакет {packageId}. Повторное получение не выполнено.", MelviliaMsgBoxFlags.Warning);
                return;
            }

            // Duplicates are detected by comparing the package JSON text with what is already
            // queued.
            if (PackageProcessor.reprocessingPackages.Contains(packageJson))
            {
                DialogFactory.ShowMessage("Пакет уже отправлен на повторное получение.", MelviliaMsgBoxFlags.Warning);
                return;
            }

            if (!DialogFactory.ShowDialog($"Отправить пакет с идентификатором {packageId} на повторное получение?", MelviliaMsgBoxButtonSet.YesNo, MelviliaMsgBoxFlags.Warning))
                return;

            // The package is only queued here; it is processed at the next receiving of incoming
            // packages.
            PackageProcessor.AddForReprocessing(packageJson);
            TraceLogger.Instance.Write($"Пользователь #{SharedSettings.Current.UserId} отправил пакет {packageId} на повторное получение", nameof(ReprocessAsync));
            DialogFactory.ShowMessage("Пакет отправлен на повторное получение. Оно будет выполнено при следующем получении входящих пакетов.", MelviliaMsgBoxFlags.Information);
        }

        private async Task FindPackagesToDeleteAsync()
        {
            IsBusy = true;
            try
            {
                // A new Cleaner in user mode is created for each search, so DeletePackagesAsync
                // always works with the cleaner of the latest search.
                _cleaner = new Cleaner(ClearMode.User);
                // Packages created before ClearOldData_EndDate are selected and listed oldest
                // first.
                List<PackageToDeleteVM> found = await _cleaner.FindPacketsForTaskAsync(ClearOldData_EndDate);

                PackagesToDelete.Clear();
                foreach (var p in found.OrderBy(x => x.CreateDate))
                    PackagesToDelete.Add(p);
                StatusText = $"Найдено пакетов для удаления: {PackagesToDelete.Count}";
            }
            catch (Exception ex)
            {
                DialogFactory.ShowMessage("Ошибка при поиске пакетов для удаления: " + ex.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DeletePackagesAsync()
        {
            if (!DialogFactory.ShowDialog($"Удалить из БД ИПО данные найденных пакетов ({PackagesToDelete.Count})?",
                    MelviliaMsgBoxButtonSet.YesNo, MelviliaMsgBoxFlags.Warning))
                return;

            IsBusy = true;
            // Creating the token source enables StopDeleteCommand, and the token goes to the
            // cleaner so the user can stop the deletion.
            _deleteTokenSource = new CancellationTokenSource();
            StatusText = "Выполняется удаление...";
            try
            {
                // A copy of the found list is passed to the cleaner. The list and the history are
                // refreshed only when the call completes without an exception.
                await _cleaner.ClearDataByTaskAsync(PackagesToDelete.ToList(), _deleteTokenSource.Token);
                PackagesToDelete.Clear();
                StatusText = "Удаление завершено";
                await UpdateDelReportItemsAsync();
            }
            catch (Exception ex)
            {
                DialogFactory.ShowMessage("Ошибка при удалении данных: " + ex.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }
            finally
            {
                // Resetting to null disables the Stop command again, whether the deletion finished
                // or failed.
                _deleteTokenSource = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// История очисток БД ИПО
        /// </summary>
        public async Task UpdateDelReportItemsAsync()
        {
            try
            {
                List<DataCleaning> cleanings;
                using (var db = new MelviliaDatabaseContext())
                    cleanings = await db.DataCleanings.AsNoTracking().OrderByDescending(x => x.StartCleaning).ToListAsync();

                DelReportItems.Clear();
                foreach (var dc in cleanings)
                {
                    // Nullable flags are shown as "Да" only when true; false and null both give
                    // "Нет". A missing count of deleted packages is shown as an empty string.
                    DelReportItems.Add(new DelReportItem
                    {
                        StartCleaning = dc.StartCleaning,
                        FinishCleaning = dc.FinishCleaning,
                        IsError = dc.IsError == true ? "Да" : "Нет",
                        UserId = dc.UserId,
                        UserLogin = dc.UserLogin,
                        Host = dc.Host,
                        StartDate = dc.StartDate,
                        FinishDate = dc.FinishDate,
                        TypeCleaning = dc.TypeCleaning == DBCleaningType.OnlyFiles ? "Удаление содержимого файлов" : "Удаление всех данных",
                        NumberOfPackages = dc.NumberOfPackages,
                        PackagesDeleted = dc.NumberOfDelPackages?.ToString() ?? "",
                        StopByUser = dc.IsStopDelete == true ? "Да" : "Нет"
                    });
                }
            }
            catch (Exception ex)
            {
                DialogFactory.ShowMessage("Ошибка при чтении истории очистки: " + ex.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }
        }
    }
}
