/*
 * Starts the WPF desktop client: it sets the Russian culture, writes a start line to the loggers,
 * then lets a single instance per executable folder parse its command-line switches. From there it
 * either runs the database master dialog, runs an update and exits, or goes on to load
 * dictionaries and settings and pick the document-system API. IsAllComponentsOnline then checks
 * the document-system libraries, the Avest connection, the database schema and version, the
 * license, the dictionaries and the settings, and can open setup windows along the way. Only when
 * every check passes does it set MainWindow.xaml as the startup URI and read the alias settings;
 * otherwise the process exits.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using VellaDor.CryptAPI.Avest;
using SylaVia;
using GarbeVio;
using EdUpdater;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using SELLEVEX.Logic;
using SELLEVEX.View;
using SELLEVEX.View.Windows;

namespace SELLEVEX
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created with initial ownership in CheckSingleInstanceApp and kept in a field, so the
        /// mutex object stays reachable for as long as the App lives.
        /// </summary>
        private Mutex _mutex;
        /// <summary>
        /// Shared between UpdateSchema and Updater_OnProgressChanged; it is set only while a schema
        /// update is running.
        /// </summary>
        private LogWindow _logWindow;

        /// <summary>
        /// Runs before the Startup handlers. It sets the executable folder first, because
        /// FillFolders and the mutex name in CheckSingleInstanceApp both read it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            SharedVariables.ExecutableFolder = AppDomain.CurrentDomain.BaseDirectory;
            SharedSettings.FillFolders();
            FillSoftwareVersion(out string ver);
            var message = $"------------------------------ Запуск ИПО [режим: {SharedSettings.Current.IntegrationKindStr}] [{ver}]";
            TraceLogger.Instance.Write(message, "OnStartup");
            ReceiverLogger.Instance.Write(message, "OnStartup");
            SenderLogger.Instance.Write(message, "OnStartup");
            UserSenderLogger.Instance.Write(message, "OnStartup");

            // Sets ru-RU both on the current thread and as the default for threads created later,
            // so dates and numbers format the same way on background threads.
            var ci = new CultureInfo("ru-RU");
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;

            // WPF elements format bound values with their Language property rather than the thread
            // culture, so the default is overridden here to match ru-RU.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement), new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Raises the Startup event only after culture, folders and logging are ready.
            base.OnStartup(e);
        }

        //Точка входа в приложение
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // A second copy started from the same folder warns and shuts down before touching
            // arguments, settings or the database.
            if (!CheckSingleInstanceApp())
            {
                EdMessageBox.ShowWarning("ИПО СМДО уже запущено.", "Информация");
                Current.Shutdown();
                return;
            }

            ProcessArgs(e.Args); // до -update: обновление читает LocalUpdateSource из SMDO.json рабочей папки

            // The database master mode shows only its dialog; returning here means no main window
            // is ever set.
            if (e.Args.Contains("-dbmaster"))
            {
                ProcessDbMaster();
                return;
            }

            // The update path always ends the process with Environment.Exit(0), whether the update
            // succeeded, found nothing newer or threw.
            if (e.Args.Contains("-update"))
            {
                try
                {
                    ProcessUpdate();
                }
                catch (Exception ex)
                {
                    EdMessageBox.ShowError(ex.Message, "Ошибка");
                }
                Environment.Exit(0);
                return;
            }

            ReadDictionaries();

            // An AppKillRequestException ends startup quietly. Any other settings error is shown,
            // but startup goes on with whatever settings were loaded.
            try { OnStartChecker.TryReadSettings(null); }
            catch (AppKillRequestException) { Current.Shutdown(); return; }
            catch (Exception ex) { EdMessageBox.ShowError(ex.GetRootMessage(), "Чтение настроек"); }
            TraceLogger.Instance.Write($"Размер буфера записи файлов: {SharedSettings.Current.FileBlockLen} МБ", nameof(App_Startup));

            // Picks the Graf provider when the settings say graf and the EAPI provider in every
            // other case. IsAllComponentsOnline later uses Hatiko.CurrentProvider.
            if (SharedSettings.Current.SedIsGrafApi == DbApi.graf) Hatiko.Init(DeloApiKind.Graf); else Hatiko.Init(DeloApiKind.EAPI);
            if (TempStatic.ForceExit) { Current.Shutdown(); return; }

            // Returns false when a required component or setup step fails or is cancelled, and in
            // that case the process exits below without a main window.
            bool allComponentOnline = IsAllComponentsOnline();
            if (allComponentOnline)
            {
                SharedVariables.Loaded = true;

                try
                {
                    // The OAIS loggers get their start line only when the license includes some
                    // OAIS option.
                    if (LicenseChecker.Contains_OAIS_ANY)
                    {
                        var message = $"------------------------------ Запуск ИПО [режим: {SharedSettings.Current.IntegrationKindStr}] [{Constants.SOFTWARE_VERSION}]";
                        InOaisLogger.Instance.Write(message, nameof(App_Startup));
                        OutOaisLogger.Instance.Write(message, nameof(App_Startup));
                    }

                    // The domain-level handler is removed again if any later step in this block
                    // throws, so it stays registered only when the main window is set to open.
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    // WPF loads StartupUri after the Startup handlers return, so the main window
                    // opens once this method finishes.
                    Current.StartupUri = new Uri("View/Windows/MainWindow.xaml", UriKind.Relative);
                }
                catch
                {
                    AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                }

            }
            else
            {
                Environment.Exit(0);
                return;
            }

            // Reached only on the online path, because the else branch exits. It reads the alias
            // file and then applies the stored send-alias setting and organization list from the
            // database.
            AliasFileHelper.CheckAndReadAlias(AliasFileHelper.GetAliasFilePath());
            StoredSettings ss = OpsInDb.Main.GetSS();
            AliasFileHelper.ShouldSendAlias = ss.SendAlias == SelleVex.Enumerates.SendAliasType.Send;
            AliasFileHelper.FillOrgsSet(ss.SendAliasToOrg);
        }

        /// <summary>
        /// The version from GetVersionStr(2) goes into SOFTWARE_VERSION, which
        /// IsAllComponentsOnline splits into major and minor numbers. The GetVersionStr(4) string
        /// is returned for the startup log line.
        /// </summary>
        private void FillSoftwareVersion(out string ver)
        {
            Assembly assm = Assembly.GetExecutingAssembly();
            Constants.SOFTWARE_VERSION = assm.GetVersionStr(2);
            Constants.SOFTWARE_BUILD_DATE = ReadBuildDate(assm);
            ver = assm.GetVersionStr(4);
            Constants.SOFTWARE_VERSION_FULL = ver;
        }

        /// <summary>
        /// A read error is only shown. IsAllComponentsOnline later checks
        /// DictionaryLogic.SuccessLastLoad and offers the dictionaries window.
        /// </summary>
        private static void ReadDictionaries()
        {
            try
            {
                DictionaryLogic.ReadFromLocalStore();
            }
            catch (Exception ex)
            {
                DialogFactory.ShowMessage(
                    $"Ошибка при чтении справочников (2563): {ex.GetRootMessage()}",
                    MelviliaMsgBoxFlags.Error
                );
            }
        }

        /// <summary>
        /// Returns the text of the embedded BuildDate.txt up to its first comma; for example
        /// "01.02.2024 10:00,extra" becomes "01.02.2024 10:00". With a missing resource or no comma
        /// an exception is thrown, logged and "---" is returned.
        /// </summary>
        private string ReadBuildDate(Assembly assembly)
        {
            string buildDate = "---";
            try
            {
                var resName = "SELLEVEX.Resources.BuildDate.txt";
                using (var stream = assembly.GetManifestResourceStream(resName))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        var strRead = reader.ReadToEnd();
                        buildDate = strRead.Substring(0, strRead.IndexOf(','));
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.Write("Ошибка при получении даты/времени сборки: " + ex.GetRootMessage(), nameof(ReadBuildDate));
            }
            return buildDate;
        }

        /// <summary>
        /// Shows the dialog modally and shuts the application down after it closes, whatever the
        /// dialog result.
        /// </summary>
        private void ProcessDbMaster()
        {
            var dbmWindow = new DbMasterWindow();
            dbmWindow.ShowDialog();

            Current.Shutdown();
        }

        /// <summary>
        /// Reads the settings file directly instead of using SharedSettings.Current, which has not
        /// been loaded on this path. UpdateManager gets true as its fourth argument's companion
        /// flag when LocalUpdateSource is null or empty.
        /// </summary>
        private void ProcessUpdate()
        {
            var sjs = SharedSettings.ReadSettingsDirect();
            bool isupMaster = string.IsNullOrEmpty(sjs.LocalUpdateSource);
            var um = new UpdateManager(AppForUpdate.SELLEVEX, Assembly.GetExecutingAssembly(), isupMaster, sjs.LocalUpdateSource);
            if (um.IsUpdateAvail == false)
            {
                EdMessageBox.ShowInfo("У вас актуальная версия ИПО СМДО.", "Информация");
                return;
            }

            if (um.DownloadUpdate())
                EdMessageBox.ShowInfo("Обновление успешно завершено. Перезапустите модуль.", "Информация");
        }

        /// <summary>
        /// Runs the checks in order and returns false at the first one that fails or that the user
        /// cancels: document-system libraries, Avest connection, schema, DB version, DB connection,
        /// dictionaries, then settings.
        /// </summary>
        private bool IsAllComponentsOnline()
        {
            LoadingWindow lw = new LoadingWindow(false, "Проверка компонентов...");
            lw.Show();

            TraceLogger.Instance.Write("Проверка наличия API СЭД ДЕЛО...", nameof(IsAllComponentsOnline));
            bool isInstalled = Hatiko.CurrentProvider.IsDeloInstalled();
            TraceLogger.Instance.Write("ОК", nameof(IsAllComponentsOnline));
            if (isInstalled == false)
            {
                lw.Close();
                EdMessageBox.ShowError("Не найдены библиотеки клиента СЭД.\r\nВыполните переустановку клиента СЭД.", "Ошибка");
                return false;
            }

            try
            {
                TraceLogger.Instance.Write("Подключение к Авест...", nameof(IsAllComponentsOnline));
                AvConnector.Connect();
                TraceLogger.Instance.Write("ОК", nameof(IsAllComponentsOnline));
            }
            catch (Exception ex)
            {
                lw.Close();
                EdMessageBox.ShowError(ex.Message, "Проверка наличия Авеста");
                TraceLogger.Instance.Write("Проверка наличия Авеста: " + ex.GetRootMessage(), nameof(IsAllComponentsOnline));
                return false;
            }

            Resources["MyFontSize"] = SharedSettings.Current.AppFontSize;

            // Splits SOFTWARE_VERSION on dots: "3.7" gives major 3 and minor 7, "3" gives minor 0,
            // and an empty string leaves both 0. These numbers are stored as the DB version and
            // compared with it.
            int majorVer = 0, minorVer = 0;
            string[] verParts = Constants.SOFTWARE_VERSION.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (verParts.Length > 0) majorVer = Convert.ToInt32(verParts[0]);
            if (verParts.Length > 1) minorVer = Convert.ToInt32(verParts[1]);

            bool schemaIsValid = false;
            try
            {
                TraceLogger.Instance.Write("Проверка модели БД...", nameof(IsAllComponentsOnline));
                schemaIsValid = BaseRepo.IsCompatibleWithModel();
                lw?.Close();
                // UpdateSchema returns true when no update is needed or the update succeeded, and
                // false when it failed or threw.
                schemaIsValid = UpdateSchema();
                TraceLogger.Instance.Write("ОК", nameof(IsAllComponentsOnline));

                if (!schemaIsValid)
                {
                    lw?.Close();
                    EdMessageBox.ShowWarning(
                        "Модель БД не соотвествует модели приложения",
                        "Внимание"
                    );
                }
                else
                {
                    // The model version is recorded only after the schema is confirmed valid.
                    BaseRepo.SetDBVersion(majorVer, minorVer); //Определим версию модели БД для дальейших сравнений
                }
            }
            catch (Exception ex)
            {
                lw?.Close();
                EdMessageBox.ShowError(
                    $"Обновление БД:\r\n{ex.GetRootMessage()}",
                    "Проверка БД"
                );
            }

            lw?.Close();
            // With an invalid schema the user must confirm the settings window to continue;
            // cancelling stops startup.
            if (!schemaIsValid)
            {
                var rsw = new SettingsWindow();
                if (rsw.ShowDialog() == false)
                    return false;
            }

            // The dev-mode switch skips the DB-to-application version check. An exception during
            // the check is shown but does not stop startup.
            if (!AppCommandArgs.IsDevModeEnabled)
            {
                /////////////////////////Проверка версии БД и версии приложения
                try
                {
                    if (!BaseRepo.CheckDBComplianceWithAppVersion(majorVer, minorVer, out string strVersionDB))
                    {
                        EdMessageBox.ShowError(
                            $"Версия БД ИПО_СМДО {strVersionDB} не соответствует версии приложения {Constants.SOFTWARE_VERSION}." +
                            $"Приложение будет закрыто. Необходимо обновить приложение.",
                            "Проверка версии БД ИПО_СМДО"
                        );
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EdMessageBox.ShowError($"Проверка соответствия модели БД и версии приложения:\r\n{ex.GetRootMessage()}", "Проверка версии БД");
                }
                /////////////////////////Проверка версии БД и версии приложения
            }

            // With no stored license, lic is null and null key and expiry values are passed to
            // CheckLicense.
            Melvilia_Licence_VM lic = Melvilia_Licence_Repository.ReadLicence();
            string m2 = LicenseChecker.CheckLicense(lic?.Key, lic?.ExpiredTs, SharedSettings.Current.CurrentOrganizationId);

            TempStatic.PrepareAdditionalOptions();

            // A wrong DB version ends startup. A failed connection alone does not; it only changes
            // the message shown when CheckSettings fails below.
            bool isConnect = OnStartChecker.TryConnectToDatabases(null, out bool isDbVersionWrong);
            if (isDbVersionWrong) return false;

            // Sets the connection string on OpsInDb.Main here, before CheckSettings and the alias
            // code read stored settings through it.
            OpsInDb.Main.SetConnectionString(MelviliaDatabaseMaster.GetConnectionString());

            // Skipped in offline mode. The administrative-procedures dictionary counts as missing
            // only when OAIS is enabled.
            if (DictionaryLogic.SuccessLastLoad == false && !AppCommandArgs.OfflineMode)
            {
                DictionariesWindow ow = new DictionariesWindow(null, true);
                StringBuilder sb = new StringBuilder();
                if (DictionaryLogic.IsLoaded_Organizations == false) sb.Append("- справочник организаций\r\n");
                if (DictionaryLogic.IsLoaded_DocTypes == false) sb.Append("- справочник видов документов\r\n");
                if (DictionaryLogic.IsLoaded_FileTypes == false) sb.Append("- справочник типов файлов\r\n");
                if (DictionaryLogic.IsLoaded_Usvc == false && SharedVariables.ContainsOAIS) sb.Append("- справочник административных процедур\r\n");
                string s = sb.ToString();

                if (!string.IsNullOrEmpty(s))
                {
                    DialogFactory.ShowMessage($"Не найдены файлы справочников:" + "\r\n" +
                        s + " Обновите недостающие справочники вручную.",
                        MelviliaMsgBoxFlags.None);

                    // The dictionaries window opens only when at least one dictionary is listed as
                    // missing; closing it without a true result stops startup.
                    if (ow.ShowDialog() != true)
                        return false;
                }
            }

            CheckLowDiskSpace();
            // When OAIS settings are incomplete, the settings window decides the result directly:
            // confirming it returns true and skips the abonent and organization checks below.
            if (!CheckSettings())
            {
                if (!isConnect)
                    DialogFactory.ShowMessage("Не удалось подключится к БД СЭД, проверьте настройки", MelviliaMsgBoxFlags.None);
                SettingsWindow s = new SettingsWindow();
                if (s.ShowDialog() == true) return true; else return false;
            }

            // Any exception from the abonent lookup or the organization check is swallowed, so
            // these steps can never stop startup.
            try
            {
                if (string.IsNullOrEmpty(SharedSettings.Current.CurrentIdAbonent))
                    SharedSettings.Current.CurrentIdAbonent = DictionaryLogic.FindIdAbonentByOrg(SharedSettings.Current.CurrentOrganizationId);

                if (!DictionaryOrganization.Instance.IsOrgExists(SharedSettings.Current.CurrentOrganizationId))
                    DialogFactory.ShowMessage(
                        $"В справочнике организаций НЦЭУ отсутствует действующая запись (isReal=1) организации с кодом СМДО текущей организации ({SharedSettings.Current.CurrentOrganizationId}). В оснастке \"Справочники\" выполните обновление справочника организаций НЦЭУ и перевыберите текущую организацию в настройках ИПО на вкладке СЭД.",
                        MelviliaMsgBoxFlags.None);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Builds the mutex name from the executable folder, so copies in different folders can run
        /// side by side. For example "c:\App\" becomes "c:0App0", then "C:0App0". result is false
        /// when a mutex with that name already exists.
        /// </summary>
        private bool CheckSingleInstanceApp()
        {
            string mutexGuid = SharedVariables.ExecutableFolder.Replace("\\", "0");
            mutexGuid = mutexGuid.Substring(0, 1).ToUpper() + mutexGuid.Substring(1, mutexGuid.Length - 1);
            bool result;
            _mutex = new Mutex(true, mutexGuid, out result);
            return result;
        }

        /// <summary>
        /// Dev mode and the work folder are reset first, so they take their defaults unless a
        /// switch below sets them again. Each argument matches at most one branch, because each
        /// match ends with continue.
        /// </summary>
        private void ProcessArgs(string[] args)
        {
            TraceLogger.Instance.Write($"Обработка аргументов командной строки... {String.Join(" ", args)}", nameof(ProcessArgs));

            AppCommandArgs.IsDevModeEnabled = false;
            SettingsStorage.SetWorkDir(AppDomain.CurrentDomain.BaseDirectory);
            if (args == null) return;

            foreach (string oneArg in args)
            {
                if (oneArg.EqualsIgnoreCase($"-{ARG.debug}"))
                {
                    System.Windows.MessageBox.Show("Debug");
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.spt}"))
                {
                    AppCommandArgs.SuppressTasks = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.sapk}"))
                {
                    AppCommandArgs.SkipApkCheck = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.kipp}"))
                {
                    AppCommandArgs.Kipp = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.devmode}"))
                {
                    AppCommandArgs.IsDevModeEnabled = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.sats}"))
                {
                    AppCommandArgs.ShowAllToSend = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.hvw}"))
                {
                    CustomStorageFlags.HideSedVersionIncompatibility = true;
                    continue;
                }
                // The work folder changes only when the argument splits into exactly two parts on
                // '='; "-wod=a=b" is ignored.
                if (oneArg.StartsWithIgnoreCase($"-{ARG.wod}="))
                {
                    var argParts = oneArg.Split(new char[] { '=' });
                    if (argParts.Length == 2)
                    {
                        SettingsStorage.SetWorkDir(argParts[1]);
                    }
                    continue;
                }
                // Matched with StartsWith, so any argument that begins with this switch name turns
                // the flag on.
                if (oneArg.StartsWithIgnoreCase($"-{ARG.dbak}"))
                {
                    AppCommandArgs.DisableBackFile = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.omo}"))
                {
                    AppCommandArgs.OfflineMode = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.logsql}"))
                {
                    AppCommandArgs.IsLogQueries = true;
                    continue;
                }
                if (oneArg.EqualsIgnoreCase($"-{ARG.remdg}"))
                {
                    CustomStorageFlags.RestoreLastDocGroupForReg = true;
                    continue;
                }
                // A numeric value from 1 to 100 is kept, and any other number gives 10: "-epp=50"
                // sets 50 and "-epp=150" sets 10. A value that does not parse leaves the setting
                // unchanged.
                if (oneArg.StartsWithIgnoreCase($"-{ARG.epp}="))
                {
                    var argParts = oneArg.Split(new char[] { '=' });
                    if (int.TryParse(argParts[1], out int num))
                        AppCommandArgs.NCES_ElementsPerPage = (num > 0 && num < 101) ? num : 10;
                    continue;
                }
            }

            TraceLogger.Instance.Write("ОК", nameof(ProcessArgs));
        }

        /// <summary>
        /// Integer division turns bytes into whole megabytes, so 150.9 MB free counts as 150 and
        /// shows the warning, because it is below the 200 MB limit. The warning does not stop
        /// startup.
        /// </summary>
        private void CheckLowDiskSpace()
        {
            int minFreeDiskSize = 200; // Мб
            var currFolder = new FileInfo(AppDomain.CurrentDomain.BaseDirectory);
            string currDriveRoot = Path.GetPathRoot(currFolder.FullName);
            DriveInfo drive = new DriveInfo(currDriveRoot);
            long currSize = drive.AvailableFreeSpace / 1024 / 1024;
            if (currSize < minFreeDiskSize)
                System.Windows.MessageBox.Show($"Заканчивается свбодное место на диске {currDriveRoot} (менее {minFreeDiskSize} Мб). При нехватке свободного места на диске возможна некорректная работа ИПО.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The header line is always added, but the message is shown only when at least one field
        /// is missing. Both OAIS groups are checked only when manual OAIS registration is off.
        /// </summary>
        private bool CheckSettings()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Не заполнены настройки на вкладке 'ОАИС':\r\n");
            bool noErrors = true;
            var ss = OpsInDb.Main.GetSS();

            ////////////////////////////ОАИС
            if (LicenseChecker.Contains_OAIS_ANY && !ss.OaisEnableManualRegistration)
            {
                if (string.IsNullOrWhiteSpace(ss.DeliveryKindOaisName))
                {
                    sb.Append("   - не выбран 'Вид доставки для ОАИС'\r\n");
                    noErrors = false;
                }

                if (string.IsNullOrWhiteSpace(ss.FirstOaisAutoRegistrationCardName))
                {
                    sb.Append("   - не выбрана 'Картотека для регистрации (#1)'\r\n");
                    noErrors = false;
                }

                if (string.IsNullOrWhiteSpace(ss.FirstOaisAutoRegistrationDocGroupName))
                {
                    sb.Append("   - не выбрана 'Группа документов для регистрации (#1)'\r\n");
                    noErrors = false;
                }
            }

            if (LicenseChecker.Contains_OAIS_MPR && !ss.OaisEnableManualRegistration)
            {
                if (string.IsNullOrWhiteSpace(ss.SecondOaisAutoRegistrationCardName))
                {
                    sb.Append("   - не выбрана 'Картотека для регистрации  (#2)'\r\n");
                    noErrors = false;
                }

                if (string.IsNullOrWhiteSpace(ss.SecondOaisAutoRegistrationDocGroupName))
                {
                    sb.Append("   - не выбрана 'Группа документов для регистрации  (#2)'\r\n");
                    noErrors = false;
                }

                ///////////////////////////////////////////////Особая регистрация для SecondOawRegCardName
                if (string.IsNullOrWhiteSpace(ss.SpecialSelectedApSmdoCode))
                {
                    sb.Append("   - не выбрана 'АП для отдельной регистрации'\r\n");
                    noErrors = false;
                }
                else
                {
                    // Compares the stored procedure code with the dictionary codes
                    // case-insensitively. When no match is found, the stored SpecialSelectedApName
                    // item is cleared so the user has to choose the procedure again.
                    if (DictionaryLogic.NcesAPList.Where(x => x.SmdoCode != null && x.SmdoCode.ToLower() == ss.SpecialSelectedApSmdoCode.ToLower())
                        .FirstOrDefault() == null)
                    {
                        sb.Append("   - код АП из настроек не найден в справочнике АП НЦЭУ, перевыберите АП для отдельной регистрации заново\r\n");
                        System_Item_Repository.SetItem("SpecialSelectedApName", "");
                        noErrors = false;
                    }
                }
            }

            if (!noErrors) DialogFactory.ShowMessage(sb.ToString(), MelviliaMsgBoxFlags.None);

            return noErrors;
        }

        /// <summary>
        /// Logs the message, root message and stack trace, then shows the root message to the user.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            TraceLogger.Instance.Write($"Критический сбой: [{e.Exception?.Message}]: [{e.Exception?.GetRootMessage()}] : {e.Exception?.StackTrace}", nameof(App_DispatcherUnhandledException));
            System.Windows.MessageBox.Show(e.Exception.GetRootMessage(), "Необработанное исключение", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Shows only exceptions of type Exception; other exception objects are ignored.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex) System.Windows.MessageBox.Show(ex.GetRootMessage(), "Необработанное исключение", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The progress and failure handlers are attached only for the duration of the update and
        /// detached in finally, even when UpdateSchema throws. _logWindow is created before they
        /// are attached because Updater_OnProgressChanged uses it.
        /// </summary>
        private bool UpdateSchema()
        {
            bool runOk = false;
            var updater = new DbUpdater();
            if (updater.IsNeedUpdateSchema())
            {
                System.Windows.MessageBox.Show("Для перехода на новую версию будет произведено обновление БД.", "Обновление", MessageBoxButton.OK, MessageBoxImage.Information);
                _logWindow = new LogWindow();
                _logWindow.Show();
                updater.OnProgressChanged += Updater_OnProgressChanged;
                updater.OnProcessFail += Updater_OnProcessFail;
                try
                {
                    bool ok = updater.UpdateSchema();
                    // The log window is closed and cleared only on success; on a false result or
                    // an exception it stays open and runOk stays false.
                    if (ok)
                    {
                        System.Windows.MessageBox.Show("Обновление БД выполнено успешно.", "Обновление", MessageBoxButton.OK, MessageBoxImage.Information);
                        _logWindow.Close();
                        _logWindow = null;
                        runOk = true;
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace, "Обновление", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    updater.OnProgressChanged -= Updater_OnProgressChanged;
                    updater.OnProcessFail -= Updater_OnProcessFail;
                }
            }
            else
                runOk = true;
            updater = null;

            return runOk;
        }

        /// <summary>
        /// Adds each updater message to the log window that UpdateSchema opened for this run.
        /// </summary>
        private void Updater_OnProgressChanged(string message)
        {
            _logWindow.AddItem(message);
        }

        private void Updater_OnProcessFail(string message)
        {
            System.Windows.MessageBox.Show(message, "Обновление", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
