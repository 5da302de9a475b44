/*
 * Runs the application's main window: it builds one hidden control per main-menu folder kind, runs
 * the startup checks, shows the chosen folder, keeps the menu counts current and shuts the
 * application down in an ordered way. The constructor groups the menu, wires view-model events and
 * fills activatedFolders. Window_Loaded then runs the optional availability check and
 * ProcessOnConstructAsync, which covers licence, user number, concurrent-session checks and
 * starting the background workers. RefreshFolderContent redraws folders from cache, sets
 * TempUpdater filter flags first and ends in UpdateDocCount. ProcessExit, guarded by
 * _processingExit, cancels the workers, clears temp files, writes log lines and calls
 * Application.Current.Shutdown.
 */
using VellaDor;
using SylaVia;
using GarbeVio;
using EdUpdater;
using SELLEVEX.View.UserControls;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SELLEVEX.View.Windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned in ProcessOnConstructAsync rather than in the constructor, so it stays null
        /// until Window_Loaded reaches that step; SharedVariables_OnSuicideRequested goes through
        /// it.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Holds at most one folder control per FolderKinds value, filled by RecreateFolders.
        /// RefreshFolderContent indexes it directly, so a kind with no control throws
        /// KeyNotFoundException there.
        /// </summary>
        public readonly Dictionary<FolderKinds, ILogicFolder> activatedFolders;
        /// <summary>
        /// Static delegate: the constructor adds a handler with += that calls
        /// UpdateDocCount(false), and nothing here removes it.
        /// </summary>
        public static Action UpdateDocCountEvent;

        /// <summary>
        /// Set when startup must stop, either because a settings dialog was cancelled or because
        /// the user number is already online without the multi-user option. Window_Loaded then
        /// calls ProcessExit, which skips its pending-documents warning when this is set.
        /// </summary>
        private bool _forceExit;
        /// <summary>
        /// Lets ProcessExit run its shutdown sequence once; a repeat call, for example from
        /// Window_Closing, only saves window size and returns.
        /// </summary>
        private bool _processingExit;
        /// <summary>
        /// Taken from the DataContext that InitializeComponent sets up.
        /// </summary>
        private readonly MainWindow_ViewModel viewModel;
        /// <summary>
        /// Saved by ForceUpdateAsync and put back by RestoreSelection.
        /// </summary>
        private IInputElement _lastInputElement;

        public MainWindow()
        {
            InitializeComponent();

            // Must exist before RecreateFolders and before any selection change reaches
            // ShowSelectedFolder.
            activatedFolders = new Dictionary<FolderKinds, ILogicFolder>();

            // Applies only the stored width and height; any failure leaves the sizes set in the
            // markup.
            this.RestoreWindowPositionAndSize();

            // До вызова InitializeComponent() не работает
            ICollectionView view = CollectionViewSource.GetDefaultView(this.mainMenuListView.ItemsSource);
            // Groups menu items by their GroupTitle property; later view.Refresh calls regroup
            // items whose titles changed.
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupTitle");
            view.GroupDescriptions.Add(groupDescription);

            // The cast throws if the markup set a DataContext of another type.
            this.viewModel = (MainWindow_ViewModel)this.DataContext;
            // Attached before Init, unlike the three handlers after it, so a menu refresh
            // requested during Init is handled here.
            viewModel.OnRequestUpdateMenuView += ViewModel_OnRequestUpdateMenuView;
            view.Refresh(); // Перед viewModel.Init(), т.к. в нём есть заполнение StatusText - MainMenuListView_SelectionChanged
            viewModel.Init(this);
            viewModel.OnRefreshRequired += ViewModel_OnRefreshRequired;
            viewModel.OnSettignsApplied += ViewModel_OnSettignsApplied;
            viewModel.OnMainMenuSelectRequired += ViewModel_OnMainMenuSelectRequired;

            // Folder controls are created before the first selection is made. ShowSelectedFolder
            // ignores kinds that are not yet in activatedFolders.
            this.RecreateFolders();
            // First throws InvalidOperationException if no menu item has kind _010_OutToSend.
            this.viewModel.SelectedFolder = this.viewModel.MainMenuItems.First(x => x.FolderKind == FolderKinds._010_OutToSend);

            UpdateDocCountEvent += () =>
              {
                  UpdateDocCount(false);
              };

            // Удаление временных файлов
            ClearTempFolder(false);

            // The extended-log flag is read once here; later changes to the setting are not
            // applied by this line.
            ExternalLogger.SetLogger(TraceLogger.Instance, SharedSettings.Current.EnableExtendedLog);

            // Only logs the reason; the session end is neither cancelled nor turned into
            // ProcessExit here.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            TraceLogger.Instance.Write($"Зафиксировано завершение работы ОС/сессии пользователя: {e.Reason}", nameof(this.SystemEvents_SessionEnding));
        }

        private void ViewModel_OnRequestUpdateMenuView(object sender, EventArgs e)
        {
            // Rebuilds the grouped menu view so that changed titles or counts show up.
            ICollectionView view = CollectionViewSource.GetDefaultView(this.mainMenuListView.ItemsSource);
            view.Refresh();
        }

        /// <summary>
        /// If the window is activated while hidden, it is made visible again; any exception from
        /// that is swallowed.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                if (this.Visibility != Visibility.Visible)
                    this.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// async void handler. The window is disabled only while the availability check is awaited.
        /// A failed check opens the settings dialog, and confirming it only shows a restart notice;
        /// startup then goes on either way. ProcessOnConstructAsync runs after this, and _forceExit
        /// is read only once that sequence has finished.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AppCommandArgs.SkipApkCheck)
            {
                this.IsEnabled = false;
                StoredSettings ss = OpsInDb.Main.GetSS(nameof(Window_Loaded));
                // AppCommandArgs.SkipApkCheck skips this whole block, including the settings
                // dialog.
                bool isApkOnline = await OnStartChecker.IsApkOnlineAsync(ss.ApkUrl, ss.ApkLoginPassPair, false);
                this.IsEnabled = true;
                // Если проверки не прошли - открываем окно параметров
                if (!isApkOnline)
                {
                    SettingsWindow w = new SettingsWindow(null, 0);
                    var t = w.ShowDialog();
                    // ShowDialog returns bool?; only an explicit true leads to the restart notice.
                    if (t == true)
                    {
                        MessageBox.Show("Необходимо перезапустить модуль.", "Проверка БД", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            await this.ProcessOnConstructAsync();
            if (_forceExit)
                ProcessExit(false, "Приложение будет закрыто");

            this.SelectMainMenu();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With ShutdownOnClose the close turns into a full exit; otherwise a visible window is
            // hidden to the tray and the close is cancelled.
            if (SharedSettings.Current.ShutdownOnClose)
            {
                ProcessExit(false, "Приложение будет закрыто");
            }
            else
            {
                // A close that comes while the window is already hidden is not cancelled.
                if (this.Visibility == Visibility.Visible)
                {
                    e.Cancel = true;
                    this.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Creates each control with its type's parameterless constructor; the cast throws if that
        /// type is not an ILogicFolder. Kinds already in the dictionary are skipped, so a second
        /// menu item with the same kind shares the first control and a repeat call only adds new
        /// kinds. New controls start collapsed until ShowSelectedFolder shows one.
        /// </summary>
        private void RecreateFolders()
        {
            foreach (MainMenuItem mainMenuItem in viewModel.MainMenuItems)
            {
                if (!activatedFolders.ContainsKey(mainMenuItem.FolderKind))
                {
                    UserControl ff = (UserControl)Activator.CreateInstance(mainMenuItem.FolderType);
                    ff.Visibility = Visibility.Collapsed;
                    ff.Focusable = true;
                    activatedFolders.Add(mainMenuItem.FolderKind, (ILogicFolder)ff);
                    this.FoldersGrid.Children.Add(ff);
                }
            }
        }

        private async void ViewModel_OnRefreshRequired(object sender, EventArgs e)
        {
            // ForceUpdateAsync catches update errors itself, which matters because an exception
            // escaping this async void handler would not be observed by the caller.
            await ForceUpdateAsync(LogicFolderKind.All);
        }

        private void ViewModel_OnSettignsApplied(object sender, EventArgs e)
        {
            // An exit request wins over a list refresh; UpdateIcon still runs afterwards in both
            // branches.
            if (SharedVariables.ForceShutdown)
            {
                ProcessExit(false, "Приложение будет закрыто");
            }
            else if (SharedVariables.UpdateLists)
                RefreshFolderContent(LogicFolderKind.All, false);

            this.viewModel.UpdateIcon();
        }

        /// <summary>
        /// Запуск событий, после создания объекта окна
        /// </summary>
        private async Task ProcessOnConstructAsync()
        {
            // Clears flags from any earlier settings round, so that only dialogs opened during
            // this startup can set them.
            SharedVariables.ForceShutdown = false;
            SharedVariables.UpdateLists = false;

            // From here on SharedVariables_OnSuicideRequested can reach this window through
            // Instance.
            Instance = this;

            MyNotifyIcon.Icon = TempStatic.GetStateIcon(AppIconKind.Normal_1); // Всегда стоит иконка, как при отсутствии обработки.

            this.viewModel.SetParsedDocCountMessage();

            // Если при старте ИПО сказано, что нужно свернуть его в трей:
            if (SharedSettings.Current.LaunchHidden)
            {
                this.Visibility = Visibility.Hidden;
                Toaster.Show("Приложение запущено", false, NotificationType.Info, false);
            }

            // Runs before the user-activity and checkin repository calls further down.
            MelviliaDatabaseMaster.Initialize();

            // The handler sends the exit to the UI thread, so it can be raised from any thread.
            SharedVariables.OnSuicideRequested += this.SharedVariables_OnSuicideRequested;

            // When this returns false, the settings dialog opens at tab 0, its result is ignored,
            // and CheckSettingsAsync and PrepareAdditionalOptions are skipped.
            var isLicenseActive = SelleVex.Controller.UiMessage.DoSomething();

            if (isLicenseActive)
            {
                await this.CheckSettingsAsync();
                TempStatic.PrepareAdditionalOptions();
            }
            else
            {
                bool? settignsDialogResult;
                settignsDialogResult = new SettingsWindow(this, 0).ShowDialog();
            }

            // With the multi-user option, user number 0 counts as unset. The loop reopens the
            // settings on klTab until a nonzero number is saved; a false dialog result sets
            // _forceExit and ends startup.
            if (LicenseChecker.Contains_MELVILIA_KL)
            {
                if (SharedSettings.Current.UserId == 0)
                {
                    DialogFactory.ShowMessage("Необходимо задать порядковый номер пользователя.", MelviliaMsgBoxFlags.Error);
                    // Сначала задаём порядковый номер пользователя ИПО:
                    while (SharedSettings.Current.UserId == 0)
                    {
                        bool? settignsDialogResult = new SettingsWindow(this, "klTab").ShowDialog();
                        if (settignsDialogResult == false)
                        {
                            _forceExit = true;
                            return;
                        }
                    }
                }
            }
            else
            {
                // Without the option, the user number is fixed to 1 and saved before the online
                // check below.
                SharedSettings.Current.UserId = 1;
                SharedSettings.SaveToFile(true);
                StreamOwnerRepo.TakeNext();
            }
            string computerName;

            // If the number is already online elsewhere and the multi-user option is absent,
            // startup stops. With the option, the loop repeats until a free number is chosen.
            // Example: number 3 is online on another computer, so the user is warned and picks 4
            // in klTab, and the loop checks 4 again. Cancelling the dialog stops startup.
            if (Melvilia_User_Activity_Repository.IsUserOnline(null, SharedSettings.Current.UserId, out computerName))
            {
                if (!LicenseChecker.Contains_MELVILIA_KL)
                {
                    DialogFactory.ShowMessage($@"С компьютера '{computerName}' уже выполнена активация пользователя в ИПО СМДО." + $@"{Environment.NewLine}Для одновременной работы нескольких пользователей необходимо приобрести опцию ИПО [КЛ].", MelviliaMsgBoxFlags.Error);
                    _forceExit = true;
                    return;
                }
                else
                {
                    string computerISsuser;
                    while (Melvilia_User_Activity_Repository.IsUserOnline(null, SharedSettings.Current.UserId, out computerISsuser))
                    {
                        DialogFactory.ShowMessage($"Пользователь с порядковым номером '{SharedSettings.Current.UserId}' уже работает в ИПО СМДО с компьютера '{computerISsuser}'. " + "Выберите новый порядковый номер.", MelviliaMsgBoxFlags.Warning);
                        bool? settignsDialogResult = new SettingsWindow(this, "klTab").ShowDialog();
                        if (settignsDialogResult == false)
                        {
                            _forceExit = true;
                            return;
                        }
                    }
                }
            }

            // The CRL check runs only when the setting asks for it.
            if (SharedSettings.Current.CheckCrlOnStart)
            {
                CrlHelper.CheckForExpiredCrlsUI();
            }

            this.viewModel.CheckLicenceExpiration();

            // Background workers start only after all the user checks above have passed.
            MainWindow.RunTasks();

            Checkin_Repository.RemoveCurrentUserCheckins(); // На случай вылета и т.п.
            viewModel.UpdateWorkMode();

            // The tray icon becomes visible only here, so startup paths that return early never
            // show it.
            this.MyNotifyIcon.Visibility = Visibility.Visible;
            this.viewModel.CheckForUpdates();
        }

        /// <summary>
        /// The SuppressTasks argument skips all workers. Only the Автомат integration type starts
        /// these four workers. ProcessExit checks IsInitialized before it cancels the activity,
        /// receiver and sender workers.
        /// </summary>
        private static void RunTasks()
        {
            if (AppCommandArgs.SuppressTasks)
                return;

            if (SharedSettings.Current.IntegrationType == IntegrationKind.Автомат)
            {
                ActivityUpdater_Thread.Instance.Initialize();

                SenderThread.Instance.Initialize();
                PackageReceiverTask.Instance.Initialize();

                AutoCleanerTask.Instance.Initialize();
            }
        }

        private void SharedVariables_OnSuicideRequested(object sender, EventArgs e)
        {
            try
            {
                // Dispatcher.Invoke runs ProcessExit on the UI thread whatever thread raised the
                // event.
                Application.Current.Dispatcher.Invoke(() => Instance.ProcessExit(false, "Приложение будет закрыто"));
            }
            catch
            {
                // Есть риск, если будет уже закрыт ProcessShutdown(). 
            }
        }

        /// <summary>
        /// Проверка настроек ИПО. 
        /// </summary>
        [Obsolete("Untested query")]
        private async Task CheckSettingsAsync()
        {
            // Collects one label for each configured setting whose stored identifier no longer
            // resolves. Each of the four checks runs on its own, so all four can be reported
            // together.
            var msgs = new List<string>();

            if (!string.IsNullOrEmpty(SharedSettings.Current.CurrentAdditionalDocLinkName))
            {
                // The query text depends on Hatiko.ApiKind: an SQL select for EAPI, otherwise a
                // filter query in braces. An empty row array means the identifier is gone.
                string q = Hatiko.ApiKind == DeloApiKind.EAPI
                    ? $"select isn_lclassif from link_cl where isn_lclassif = {SharedSettings.Current.CurrentAdditionalDocLinkIsn}"
                    : "{linkClsPg(filter:{isnLclassif:{equal:{value:" + SharedSettings.Current.CurrentAdditionalDocLinkIsn.ToString() + "}}}){items{isnLclassif}}}";

                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(q);
                if (rows.Length == 0)
                    msgs.Add("-Связка для дополнений к основному документу");
            }

            if (!string.IsNullOrEmpty(SharedSettings.Current.DefaultAdditionalDocRubric))
            {
                // Проверяем рубрикатор видов доп. материалов
                List<RubricModel> rubrs = await SqlQueriesCustom.GetRubricListAsync("СМДО_Виды доп.материалов");
                // Matches on the code suffix: with index code 12, a code ending in "-12" matches,
                // but one ending in "x12" does not.
                if (!rubrs.Any(x => x.Code.EndsWith("-" + SharedSettings.Current.DefaultAdditionalDocRubricIndexCode)))
                {
                    msgs.Add("-Используемый по умолчанию вид доп. материалов");
                }
            }

            if (!string.IsNullOrEmpty(SharedSettings.Current.CardForAddDocumentsRegistrationName))
            {
                // Проверяем картотеку для регистрации
                string q = Hatiko.ApiKind == DeloApiKind.EAPI
                    ? $"select due from department where due = '{SharedSettings.Current.CardForAddDocumentsRegistrationDCode?.Replace("'", "''")}'"
                    : "{departmentsPg(filter:{due:{equal:{value:\"" + SharedSettings.Current.CardForAddDocumentsRegistrationDCode + "\"}}}){items{due}}}";

                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(q);
                if (rows.Length == 0)
                    msgs.Add("-Картотека для регистрации входящих доп. материалов");
            }

            if (!string.IsNullOrEmpty(SharedSettings.Current.DocGroupForAddDocumentsRegistrationName))
            {
                // Проверяем группу документов для регистрации
                string q = Hatiko.ApiKind == DeloApiKind.EAPI
                    ? $"select due from docgroup_cl where due = '{SharedSettings.Current.DocGroupForAddDocumentsRegistrationDCode?.Replace("'", "''")}'"
                    : "{docgroupClsPg(filter:{due:{equal:{value:\"" + SharedSettings.Current.DocGroupForAddDocumentsRegistrationDCode + "\"}}}){items{due}}}";

                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(q);
                if (rows.Length == 0)
                    msgs.Add("-Группа документов для регистрации входящих доп. материалов");
            }

            // Any missing identifier shows a single message listing them one per line and opens
            // the settings at tab 0. The dialog result is ignored and nothing is checked again.
            if (msgs.Count > 0)
            {
                MessageBox.Show($"На вкладке \'Доп. материалы\', перевыберите следующие параметры (не найдены идентификаторы):{Environment.NewLine}{string.Join(Environment.NewLine, msgs)}", "Настройки", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                new SettingsWindow(this, 0).ShowDialog();
            }
        }

        public void ChangeUiForUpdateData(bool nowUpdating)
        {
            // Dims and disables the main grid and shows an indeterminate bar while an update runs;
            // false reverses each step.
            if (nowUpdating)
            {
                MainWindowMainGrid.IsEnabled = false;
                MainWindowMainGrid.Opacity = 0.4;
                ProgressBarView.ProgressBarSimple.IsIndeterminate = true;
                ProgressBarView.Visibility = Visibility.Visible;
            }
            else
            {
                MainWindowMainGrid.IsEnabled = true;
                MainWindowMainGrid.Opacity = 1;
                ProgressBarView.Visibility = Visibility.Hidden;
                ProgressBarView.ProgressBarSimple.IsIndeterminate = false;
            }
        }

        public void ProgressBarSetValue(int value)
        {
            ProgressBarView.ProgressBarSimple.Value = value;
        }

        /// <summary>
        /// Also sets the text label next to the bar.
        /// </summary>
        public void ProgressBarSetValue(int value, string userState)
        {
            ProgressBarView.ProgressBarSimple.Value = value;
            ProgressBarView.UserStateLabel.Content = userState;
        }

        public async Task ForceUpdateAsync(LogicFolderKind scaleOfUpdate = LogicFolderKind.All)
        {
            // CanRefresh guards against overlap: a call made while an update runs does nothing. It
            // is set back in finally, so a failed update does not block later ones.
            if (viewModel.CanRefresh)
            {
                viewModel.CanRefresh = false;
                _lastInputElement = FocusManager.GetFocusedElement(this);
                // Only a full or To-register update clears the new-document counter and its status
                // line.
                if (scaleOfUpdate == LogicFolderKind.All || scaleOfUpdate == LogicFolderKind.In_ToRegister)
                {
                    SharedVariables.NewDocumentCount = 0;
                    viewModel.StatusText = "Получены документы, но не отображены в папке \"Для регистрации\": 0";
                }
                try
                {
                    TraceLogger.Instance.Write("Начало обновления логических папок...", nameof(this.ForceUpdateAsync));

                    await Updater.StartAsync(scaleOfUpdate);

                    TraceLogger.Instance.Write("Конец обновления всех логических папок", nameof(this.ForceUpdateAsync));

                }
                catch (Exception ex)
                {
                    // Errors are logged and shown, not rethrown, so callers awaiting this never
                    // see an exception from Updater.StartAsync.
                    TraceLogger.Instance.Write($"Ошибка при обновлении логических папок: {ex.GetRootMessage()}", nameof(this.ForceUpdateAsync));
                    DialogFactory.ShowMessage($"Ошибка при обновлении информации в логических папках: {ex.GetRootMessage()}", MelviliaMsgBoxFlags.Error);
                }
                finally { viewModel.CanRefresh = true; }

                // Runs even after a failed update. Only these two scales change the selected
                // folder.
                if (scaleOfUpdate == LogicFolderKind.Out_ToSend)
                    viewModel.SelectFolder(FolderKinds._010_OutToSend);
                else if (scaleOfUpdate == LogicFolderKind.In_ToRegister)
                    viewModel.SelectFolder(FolderKinds._110_InToRegister);
            }
        }

        private void ExitItem_Click(object sender, RoutedEventArgs e)
        {
            ProcessExit(false, "Приложение будет закрыто");
        }

        #region Window positions & size
        /// <summary>
        /// Any load failure is swallowed, and the markup sizes stay in effect.
        /// </summary>
        private void RestoreWindowPositionAndSize()
        {
            try
            {
                UISettings.Load();

                this.Width = UISettings.MainWndWidth;
                this.Height = UISettings.MainWndHeight;
            }

            catch { }
        }

        private void SaveWindowPositionAndSize()
        {
            // A hidden window's position is not saved. Because ProcessExit calls this before its
            // re-entry guard, every call to ProcessExit saves again.
            if (this.Visibility != System.Windows.Visibility.Visible)
                return;
            try
            {
                UISettings.MainWndLeft = this.Left;
                UISettings.MainWndTop = this.Top;
                UISettings.MainWndWidth = this.Width;
                UISettings.MainWndHeight = this.Height;
                UISettings.Save();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// The order matters: stop workers, warn about pending documents, clear temp files, remove
        /// checkins, disconnect, log, then shut down.
        /// </summary>
        public void ProcessExit(bool showMessage, string message = "Приложение будет закрыто")
        {
            SaveWindowPositionAndSize();

            if (_processingExit)
                return;
            _processingExit = true;

            if (showMessage)
                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Error);

            // For the activity and receiver workers the token is cancelled first and a modal
            // TerminateWindow is then shown, but only while the worker is running.
            if (ActivityUpdater_Thread.Instance.IsInitialized && ActivityUpdater_Thread.Instance.IsWorking)
            {
                ActivityUpdater_Thread.Instance.TokenSource.Cancel();
                new TerminateWindow(TheadKind.ActivityUpdaterTask, "Остановка мониторинга...").ShowDialog();
            }

            if (PackageReceiverTask.Instance.IsInitialized)
            {
                if (PackageReceiverTask.Instance.IsWorking)
                {
                    PackageReceiverTask.Instance.TokenSource.Cancel();
                    new TerminateWindow(TheadKind.PackageReceiverTask, "Остановка потока скачивания/разбора пакетов...").ShowDialog();
                }
            }

            // For the sender the TerminateWindow is shown before the token is cancelled, and the
            // token is cancelled whenever the worker is initialized, running or not.
            if (SenderThread.Instance.IsInitialized)
            {
                if (SenderThread.Instance.IsWorking)
                    new TerminateWindow(TheadKind.PackageSenderTask, "Выполняется отправка сообщений СМДО. Пожалуйста, подождите...").ShowDialog();
                SenderThread.Instance.TokenSource.Cancel();
            }

            // The warning about pending documents is skipped on a forced exit.
            if (!_forceExit)
            {
                int unsendedDocCount = 0;
                if (unsendedDocCount > 0 || SharedVariables.NewDocumentCount > 0)
                {
                    string exitMessage = $"Поступили новые документы, но не отображены в папке Для регистрации - {SharedVariables.NewDocumentCount}, {Environment.NewLine}" +
                                      $"не отправлены документы - {unsendedDocCount}. {Environment.NewLine}" +
                                      $"Продолжение работы с этими документами возможно при следующем запуске ИПО.";
                    DialogFactory.ShowMessage(exitMessage, MelviliaMsgBoxFlags.Warning);
                }
            }

            // Удаление временных файлов
            ClearTempFolder(true);

            Checkin_Repository.RemoveCurrentUserCheckins();
            Hatiko.CurrentProvider.DisconnectAsync();

            // The same closing line goes to each log; the two OAIS logs get it only with that
            // licence option.
            var StopLogMsg = "------------------- Завершение работы ИПО";
            TraceLogger.Instance.Write(StopLogMsg, nameof(this.ProcessExit));
            ReceiverLogger.Instance.Write(StopLogMsg, nameof(this.ProcessExit));
            SenderLogger.Instance.Write(StopLogMsg, nameof(this.ProcessExit));
            UserSenderLogger.Instance.Write(StopLogMsg, nameof(this.ProcessExit));
            if (LicenseChecker.Contains_OAIS_ANY)
            {
                InOaisLogger.Instance.Write(StopLogMsg, nameof(this.ProcessExit));
                OutOaisLogger.Instance.Write(StopLogMsg, nameof(this.ProcessExit));
            }


            // Shutdown may close this window again and raise Window_Closing, which _processingExit
            // stops from starting a second exit.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Deletes the Update folder next to the executable, then empties FolderTemp while keeping
        /// the folder itself. The constructor passes false so errors are reported; ProcessExit
        /// passes true so nothing is shown.
        /// </summary>
        private void ClearTempFolder(bool silent)
        {
            string pathToUpdateDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Update");
            if (Directory.Exists(pathToUpdateDir))
            {
                try
                {
                    Directory.Delete(pathToUpdateDir, true);
                }
                catch { }
            }

            if (Directory.Exists(SharedSettings.FolderTemp))
            {
                var allFiles = Directory.GetFiles(SharedSettings.FolderTemp, "*.*", SearchOption.AllDirectories).ToList();
                foreach (string i in allFiles)
                {
                    try
                    {
                        if (File.Exists(i))
                        {
                            // Resets attributes first so that read-only files can also be deleted;
                            // a file that still fails is skipped without notice.
                            File.SetAttributes(i, FileAttributes.Normal);
                            File.Delete(i);
                        }
                    }
                    catch { }
                }

                bool errored = false;
                Exception ex = null;

                // Directories are listed before any are deleted. If Temp\A and Temp\A\B are both
                // listed, deleting A removes B, and the Exists check then skips B.
                var allDirs = Directory.GetDirectories(SharedSettings.FolderTemp, "*", SearchOption.AllDirectories).ToList();
                foreach (string i in allDirs)
                {
                    try
                    {
                        if (Directory.Exists(i))
                            Directory.Delete(i, true);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        errored = true;
                    }
                }

                // Only the last directory error is shown, and only when silent is false; both
                // operands are bool, so & gives the same result as &&.
                if (!silent & errored)
                    DialogFactory.ShowMessage("Не удается очистить папку " + SharedSettings.FolderTemp + " - " + ex?.Message, MelviliaMsgBoxFlags.Error);
            }
        }



        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the tray menu's toggle caption in step with the window's visibility.
            this.MenuItemChangeState.Header = this.Visibility == Visibility.Visible ? "Свернуть" : "Открыть";
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimising sends the window to the tray: the state goes back to Normal and the
            // window is hidden.
            if (this.WindowState == WindowState.Minimized)
            {
                // Обязательно надо переключать в Normal.
                this.WindowState = WindowState.Normal;
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The checkbox handlers only redraw from cache; RefreshFolderContent reads the new filter
        /// values from the view model.
        /// </summary>
        private void CheckBox_ShowCurrentUserRecords(object sender, RoutedEventArgs e)
        {
            RefreshFolderContent(LogicFolderKind.InProcessing, false);
        }

        private void CheckBox_ShowAP_Click(object sender, RoutedEventArgs e)
        {
            RefreshFolderContent(LogicFolderKind.InProcessing, false);
        }

        private void CheckBox_ShowHiddenDocuments_Click(object sender, RoutedEventArgs e)
        {
            RefreshFolderContent(LogicFolderKind.Hidden, false);
        }

        /// <summary>
        /// Обновить содержимое папки из кэша, без запросов к БД
        /// </summary>
        public void RefreshFolderContent(LogicFolderKind folder, bool writeLog)
        {
            // Static TempUpdater flags are set before any RefreshFromCache call, so each folder
            // redraw sees the current filter choices.
            TempUpdater.WriteLog = writeLog;
            TempUpdater.ShowHD = viewModel.ShowHiddenDocs;
            TempUpdater.ShowAP = viewModel.ShowAP;
            TempUpdater.ShowOnlyCurrentUserRecords = viewModel.ShowOnlyMyDocs;
            // Only the All, Out_ToSend and In_ToRegister cases set a label; other cases pass an
            // empty name to UpdateDocCount.
            var fromFolder = "";
            try
            {
                // Each case redraws a fixed set of folders. A missing key throws, which is caught
                // below, and folders redrawn before the failure keep their new content. A kind
                // with no case redraws nothing, but the counts are still recalculated.
                switch (folder)
                {
                    case LogicFolderKind.All:
                        fromFolder = "Обновление всех логических папок";
                        foreach (KeyValuePair<FolderKinds, ILogicFolder> af in activatedFolders)
                        {
                            af.Value.RefreshFromCache(af.Key);
                        }
                        break;

                    case LogicFolderKind.InProcessing:
                        activatedFolders[FolderKinds._020_OutSending].RefreshFromCache(FolderKinds._020_OutSending);
                        activatedFolders[FolderKinds._030_OutAllSent].RefreshFromCache(FolderKinds._030_OutAllSent);
                        activatedFolders[FolderKinds._030_OutAllSent].RefreshFromCache(FolderKinds._030_OutAllSent);
                        activatedFolders[FolderKinds._040_OutAllSentNotDeliv].RefreshFromCache(FolderKinds._040_OutAllSentNotDeliv);
                        activatedFolders[FolderKinds._050_OutAllSentDelivDisp].RefreshFromCache(FolderKinds._050_OutAllSentDelivDisp);
                        activatedFolders[FolderKinds._060_OutAllSentDelivDispErr].RefreshFromCache(FolderKinds._060_OutAllSentDelivDispErr);
                        activatedFolders[FolderKinds._070_OutAllSentDelivAddr].RefreshFromCache(FolderKinds._070_OutAllSentDelivAddr);
                        activatedFolders[FolderKinds._080_OutAllSentDelivAddrErr].RefreshFromCache(FolderKinds._080_OutAllSentDelivAddrErr);
                        activatedFolders[FolderKinds._090_OutAllSentRegistered].RefreshFromCache(FolderKinds._090_OutAllSentRegistered);
                        activatedFolders[FolderKinds._100_OutAllSentRefused].RefreshFromCache(FolderKinds._100_OutAllSentRefused);
                        activatedFolders[FolderKinds._110_InToRegister].RefreshFromCache(FolderKinds._110_InToRegister);
                        activatedFolders[FolderKinds._120_InRegistered].RefreshFromCache(FolderKinds._120_InRegistered); ;
                        activatedFolders[FolderKinds._130_InRefusedDelivery].RefreshFromCache(FolderKinds._130_InRefusedDelivery);
                        activatedFolders[FolderKinds._140_InRefusedRegistration].RefreshFromCache(FolderKinds._140_InRefusedRegistration);
                        activatedFolders[FolderKinds._150_InErrorDocuments].RefreshFromCache(FolderKinds._150_InErrorDocuments);
                        activatedFolders[FolderKinds._160_InErrorReceipts].RefreshFromCache(FolderKinds._160_InErrorReceipts);
                        break;

                    case LogicFolderKind.Hidden:
                        activatedFolders[FolderKinds._020_OutSending].RefreshFromCache(FolderKinds._020_OutSending);
                        activatedFolders[FolderKinds._030_OutAllSent].RefreshFromCache(FolderKinds._030_OutAllSent);
                        activatedFolders[FolderKinds._040_OutAllSentNotDeliv].RefreshFromCache(FolderKinds._040_OutAllSentNotDeliv);
                        activatedFolders[FolderKinds._050_OutAllSentDelivDisp].RefreshFromCache(FolderKinds._050_OutAllSentDelivDisp);
                        activatedFolders[FolderKinds._060_OutAllSentDelivDispErr].RefreshFromCache(FolderKinds._060_OutAllSentDelivDispErr);
                        activatedFolders[FolderKinds._070_OutAllSentDelivAddr].RefreshFromCache(FolderKinds._070_OutAllSentDelivAddr);
                        activatedFolders[FolderKinds._080_OutAllSentDelivAddrErr].RefreshFromCache(FolderKinds._080_OutAllSentDelivAddrErr);
                        activatedFolders[FolderKinds._090_OutAllSentRegistered].RefreshFromCache(FolderKinds._090_OutAllSentRegistered);
                        activatedFolders[FolderKinds._100_OutAllSentRefused].RefreshFromCache(FolderKinds._100_OutAllSentRefused);
                        activatedFolders[FolderKinds._110_InToRegister].RefreshFromCache(FolderKinds._110_InToRegister);
                        break;

                    case LogicFolderKind.Out_ToSend:
                        fromFolder = "Обновление папки Для отправки";
                        activatedFolders[FolderKinds._010_OutToSend].RefreshFromCache(FolderKinds._010_OutToSend);
                        break;

                    case LogicFolderKind.Out_AllSent:
                        activatedFolders[FolderKinds._030_OutAllSent].RefreshFromCache(FolderKinds._030_OutAllSent);
                        activatedFolders[FolderKinds._040_OutAllSentNotDeliv].RefreshFromCache(FolderKinds._040_OutAllSentNotDeliv);
                        activatedFolders[FolderKinds._050_OutAllSentDelivDisp].RefreshFromCache(FolderKinds._050_OutAllSentDelivDisp);
                        activatedFolders[FolderKinds._060_OutAllSentDelivDispErr].RefreshFromCache(FolderKinds._060_OutAllSentDelivDispErr);
                        activatedFolders[FolderKinds._070_OutAllSentDelivAddr].RefreshFromCache(FolderKinds._070_OutAllSentDelivAddr);
                        activatedFolders[FolderKinds._080_OutAllSentDelivAddrErr].RefreshFromCache(FolderKinds._080_OutAllSentDelivAddrErr);
                        activatedFolders[FolderKinds._090_OutAllSentRegistered].RefreshFromCache(FolderKinds._090_OutAllSentRegistered);
                        activatedFolders[FolderKinds._100_OutAllSentRefused].RefreshFromCache(FolderKinds._100_OutAllSentRefused);

                        break;

                    case LogicFolderKind.In_ToRegister:
                        fromFolder = "Обновление папки Для регистрации";
                        activatedFolders[FolderKinds._110_InToRegister].RefreshFromCache(FolderKinds._110_InToRegister);
                        break;

                    case LogicFolderKind.In_ErrorReceipts:
                        activatedFolders[FolderKinds._160_InErrorReceipts].RefreshFromCache(FolderKinds._160_InErrorReceipts);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error dialog shows the root message plus the stack trace.
                DialogFactory.ShowMessage($"Ошибка при обновлении информации в логических папках: {ex.GetRootMessage()}{Environment.NewLine}{ex.StackTrace}", MelviliaMsgBoxFlags.Error); ;
            }

            // Group titles and counts are updated even when a folder redraw failed.
            this.viewModel.UpdateGroupTitles();

            UpdateDocCount(writeLog, fromFolder);
        }

        public void UpdateDocCount(bool writeLog, string folderName = "")
        {
            var sb = new System.Text.StringBuilder();

            // Matches the exact label strings built in RefreshFolderContent: only a full or
            // To-register redraw resets the new-document counter.
            if (folderName == "Обновление всех логических папок" || folderName == "Обновление папки Для регистрации")
            {
                SharedVariables.NewDocumentCount = 0;
                viewModel.StatusText = "Получены документы, но не отображены в папке \"Для регистрации\": 0";
            }

            sb.AppendLine(folderName);

            // Only menu items that have a control get a count; each writes a line such as "Group -
            // Caption 5" into the log text.
            foreach (var i in this.viewModel.MainMenuItems)
            {
                if (this.activatedFolders.ContainsKey(i.FolderKind))
                {
                    var j = this.activatedFolders[i.FolderKind];

                    var docCount = j.GetDocCount();

                    i.TotalCount = docCount;
                    sb.AppendLine($"{i.GroupTitle} - {i.Caption} {docCount}");
                }
            }
            // The log entry is written only when writeLog is true, but TotalCount values are
            // updated either way.
            if (writeLog)
                TraceLogger.Instance.Write(sb.ToString().TrimEnd(), nameof(this.UpdateDocCount));
        }

        public void SetSendedAisDocs(string message)
        {
            // Does something only with an OAIS licence option and a non-empty message; the border
            // is shown once and never hidden here.
            if (LicenseChecker.Contains_OAIS_ANY)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    if (border2Border.Visibility != Visibility.Visible)
                        border2Border.Visibility = Visibility.Visible;

                    SendedOaisCount.Text = message;
                }
            }
        }

        private void MyNotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.HideOrShowMainWindow();
        }

        private void MenuItemChangeState_Click(object sender, RoutedEventArgs e)
        {
            this.HideOrShowMainWindow();
        }

        private void HideOrShowMainWindow()
        {
            // Showing the window also activates it so that it comes to the front.
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
                this.Activate();
            }
        }

        private void MainMenuListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedFolder();
        }

        private void ShowSelectedFolder()
        {
            // Returns quietly when there is no view model or selection yet, which the
            // constructor's early view.Refresh can cause.
            if (viewModel?.SelectedFolder == null)
                return;

            FolderKinds key = viewModel.SelectedFolder.FolderKind;
            // An unknown kind leaves whichever folder is currently visible in place.
            if (activatedFolders.ContainsKey(key))
            {
                HideAllFolders();

                // A folder whose DataContext implements IUpdate is refreshed before it is shown.
                if (this.activatedFolders[key] is FrameworkElement fe && fe.DataContext is IUpdate updatableDataContext)
                {
                    updatableDataContext.Update();
                }

                activatedFolders[key].SetVisibility(Visibility.Visible);
            }
        }

        private void HideAllFolders()
        {
            foreach (var folder in activatedFolders.Values)
                folder.SetVisibility(Visibility.Collapsed);
        }

        private void ViewModel_OnMainMenuSelectRequired(object sender, EventArgs e)
        {
            SelectMainMenu();
        }

        private void SelectMainMenu()
        {
            // Focuses the selected item's container, or else the first item's. If no container has
            // been generated yet, nothing is focused.
            if (this.mainMenuListView.ItemContainerGenerator.ContainerFromItem(this.viewModel?.SelectedFolder) is ListViewItem lvi)
            {
                lvi.Focus();
            }
            else
            {
                if (this.mainMenuListView.ItemContainerGenerator.ContainerFromIndex(0) is ListViewItem lvi1)
                {
                    lvi1.Focus();
                }
            }
        }

        public void RestoreSelection()
        {
            // Puts back the focus saved by ForceUpdateAsync; before any update the saved element
            // is null.
            FocusManager.SetFocusedElement(this, this._lastInputElement);
        }
    }
}
