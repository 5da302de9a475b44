/*
 * Окно настроек ИПО. Правит копию файла настроек (SharedSettings.Current) и параметры, хранимые в БД ИПО
 * (SYSTEM_ITEMS: маршрутизатор, ОАИС, уведомления администратору; лицензия); по кнопке "Сохранить" записывает их и
 * возвращает DialogResult = true. Изменение подключения к БД ИПО, к СЭД или режима работы требует
 * перезапуска (SharedVariables.ForceShutdown), изменение отслеживаемых периодов - обновления папок
 * (SharedVariables.UpdateLists).
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarbeVio;
using Newtonsoft.Json;
using SylaVia;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region Конструкторы

        /// <summary>
        /// Shared setup that the other two constructors run through this(). It copies the settings
        /// file and reads the SYSTEM_ITEMS values and the licence, then puts the passwords into the
        /// password fields in code. The bound objects raise no change notifications, so all of this
        /// is filled before DataContext is set.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();

            // Правится копия: при отмене текущие настройки остаются как были
            Settings = JsonConvert.DeserializeObject<SettingsInJson>(JsonConvert.SerializeObject(SharedSettings.Current));
            // Stored can be null. The password lines below then fall back to empty text, and
            // SaveButton_Click skips the database part entirely.
            Stored = OpsInDb.Main.GetSS(nameof(SettingsWindow));

            melviliaPwd.Password = Settings.GetMelviliaDatabasePassword();
            sedPwd.Password = Settings.GetSedDatabasePassword();
            apkPwd.Password = Stored?.ApkPassword ?? string.Empty;
            mailPwd.Password = Stored?.AdminEmailPassword ?? string.Empty;
            _licence = Melvilia_Licence_Repository.ReadLicence();
            LicenceKey = _licence.Key;
            // The expiry date is shown only when a key exists. With a null key both licence fields
            // start empty, and SaveButton_Click writes a licence only after the user fills in
            // both.
            LicenceExpiredTs = _licence.Key == null ? (DateTime?)null : _licence.ExpiredTs;

            // Set last, so the first binding pass already sees Settings, Stored and the licence
            // values.
            DataContext = this;
        }

        /// <param name="owner">Окно-владелец</param>
        /// <param name="code">0 - общие настройки; 1 - недоступна БД ИПО; 2 - недоступна БД СЭД</param>
        public SettingsWindow(Window owner, int code) : this()
        {
            // Any code other than 1 or 2 keeps the tab that XAML selects by default.
            if (owner != null) Owner = owner;
            if (code == 1) tabs.SelectedItem = dbTab;
            if (code == 2) tabs.SelectedItem = sedTab;
        }

        /// <param name="owner">Окно-владелец</param>
        /// <param name="tab">Имя открываемой вкладки (например, "klTab")</param>
        public SettingsWindow(Window owner, string tab) : this()
        {
            if (owner != null) Owner = owner;
            // FindName looks up an x:Name from XAML. An unknown name, or a name that is not a
            // TabItem, leaves the default tab selected.
            if (FindName(tab) is TabItem ti)
            {
                // A tab may be hidden by default (for example by KlVisibility). Opening it by name
                // makes it visible regardless.
                ti.Visibility = Visibility.Visible;
                tabs.SelectedItem = ti;
            }
        }

        #endregion

        #region Свойства для привязок

        /// <summary>Копия настроек из файла</summary>
        public SettingsInJson Settings { get; }

        /// <summary>Параметры из БД ИПО (null, если БД недоступна)</summary>
        public StoredSettings Stored { get; }

        /// <summary>
        /// Used by bindings to disable the database-stored parameters when they could not be read.
        /// </summary>
        public bool HasStored => Stored != null;

        /// <summary>Строка лицензии и срок её действия (БД ИПО); проверяет их LicenseChecker при запуске</summary>
        public string LicenceKey { get; set; }
        public DateTime? LicenceExpiredTs { get; set; }
        private readonly Melvilia_Licence_VM _licence;

        /// <summary>
        /// Enum values are exposed as arrays so combo boxes can bind to them directly. Only the two
        /// SED APIs listed in SedApis can be chosen.
        /// </summary>
        public Array IntegrationKinds => Enum.GetValues(typeof(IntegrationKind));
        public DbApi[] SedApis { get; } = { DbApi.eapi, DbApi.graf };
        public int[] IconSets { get; } = { 0, 1, 2 };
        public Array ConvertationTypes => Enum.GetValues(typeof(FilesConvertationType));
        public Array AttachFilesTypes => Enum.GetValues(typeof(AttachFilesType));
        public Array SendAliasTypes => Enum.GetValues(typeof(SendAliasType));

        /// <summary>
        /// These tabs appear only when LicenseChecker reports the matching licensed feature.
        /// </summary>
        public Visibility OaisVisibility => LicenseChecker.Contains_OAIS_ANY ? Visibility.Visible : Visibility.Collapsed;
        public Visibility KlVisibility => LicenseChecker.Contains_MELVILIA_KL ? Visibility.Visible : Visibility.Collapsed;

        #endregion

        #region Обработчики

        private void CheckMelvilia_Click(object sender, RoutedEventArgs e)
        {
            // Checks with the password typed in the window, not the saved one, so a connection can
            // be tested before saving.
            var cp = new MelviliaConnectionParams(Settings.MelviliaDatabaseServer, Settings.MelviliaDatabaseName,
                Settings.MelviliaDatabaseLogin, melviliaPwd.Password);
            // Runs modally. IsMelviliaOnline and Errors are read only after the wait window
            // closes.
            var ww = new WaitWindow(cp, null, "настройки", true) { Owner = this };
            ww.ShowDialog();
            ShowCheckResult(ww.IsMelviliaOnline, ww.Errors);
        }

        private void CheckSed_Click(object sender, RoutedEventArgs e)
        {
            // The comparison turns the DbApi choice into the boolean the connection parameters
            // take.
            var cp = new SedConnectionParams(Settings.UseOfficeIni, Settings.SedDatabaseServer, Settings.SedDatabaseOwner,
                Settings.SedDatabaseLogin, sedPwd.Password, Settings.SedIsGrafApi == DbApi.graf, true);
            var ww = new WaitWindow(null, cp, "настройки", true) { Owner = this };
            ww.ShowDialog();
            ShowCheckResult(ww.IsSedOnline, ww.Errors);
        }

        private async void CheckApk_Click(object sender, RoutedEventArgs e)
        {
            // The window stays disabled while the asynchronous check runs, and the finally block
            // re-enables it even when the check throws.
            IsEnabled = false;
            try
            {
                await OnStartChecker.IsApkOnlineAsync(Stored.ApkUrl,
                    OpsInDb.Main.GetApkLoginPassPair(Stored.ApkLogin, apkPwd.Password), true);
            }
            finally
            {
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Подключение к СЭД 24.3 и выше: сервер, пользователь и пароль принимаются после успешного входа
        /// </summary>
        private void GrafConnection_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SylaVia.UI.GrafConnectionSettingsDialog { Owner = this };
            // If the dialog is cancelled, the SED settings stay exactly as they were.
            if (dlg.ShowDialog() != true)
                return;

            // Taking these values from the login dialog also switches the SED API to graf.
            Settings.SedIsGrafApi = DbApi.graf;
            Settings.SedDatabaseServer = dlg.Server;
            Settings.SedDatabaseLogin = dlg.User;
            sedPwd.Password = dlg.Password;
            // The bound Settings object does not raise change notifications, so the bindings are
            // re-read to show the new server and login.
            RefreshBindings();
        }

        /// <summary>
        /// АП для отдельной регистрации: окно выбора записывает выбранную АП в БД ИПО
        /// </summary>
        private void SelectAp_Click(object sender, RoutedEventArgs e)
        {
            // The picker writes its choice straight into SYSTEM_ITEMS, so the values are re-read
            // from the database rather than passed back from the window.
            if (new SelectApWindow { Owner = this }.ShowDialog() != true)
                return;

            StoredSettings ss = OpsInDb.Main.GetSS(nameof(SelectAp_Click));
            if (ss == null)
                return;

            // Only these two fields are copied, so other unsaved edits held in Stored are kept.
            Stored.SpecialSelectedApName = ss.SpecialSelectedApName;
            Stored.SpecialSelectedApSmdoCode = ss.SpecialSelectedApSmdoCode;
            RefreshBindings();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The database part is saved first. Any failure there, including the licence write,
            // returns before the settings file is touched, and the window stays open.
            if (Stored != null)
            {
                try
                {
                    SaveStored();
                    // The licence is written only when both fields are filled and something
                    // differs. Values are compared after trimming and on the date only. Example:
                    // key " K1 " against stored "K1" with the same day but a different time
                    // compares equal, so nothing is written.
                    if (!string.IsNullOrWhiteSpace(LicenceKey) && LicenceExpiredTs != null
                        && (LicenceKey.Trim() != _licence.Key || LicenceExpiredTs.Value.Date != _licence.ExpiredTs.Date))
                        Melvilia_Licence_Repository.SaveLicence(LicenceKey.Trim(), LicenceExpiredTs.Value);
                }
                catch (Exception ex)
                {
                    EdMessageBox.ShowError("Не удалось сохранить настройки в БД ИПО: " + ex.GetRootMessage(), "Настройки");
                    return;
                }
            }

            SettingsInJson cur = SharedSettings.Current;
            bool reconnect = cur.MelviliaDatabaseServer != Settings.MelviliaDatabaseServer
                             || cur.MelviliaDatabaseName != Settings.MelviliaDatabaseName
                             || cur.MelviliaDatabaseLogin != Settings.MelviliaDatabaseLogin
                             || cur.GetMelviliaDatabasePassword() != melviliaPwd.Password
                             || cur.SedIsGrafApi != Settings.SedIsGrafApi
                             || cur.UseOfficeIni != Settings.UseOfficeIni
                             || cur.SedDatabaseServer != Settings.SedDatabaseServer
                             || cur.SedDatabaseOwner != Settings.SedDatabaseOwner
                             || cur.SedDatabaseLogin != Settings.SedDatabaseLogin
                             || cur.GetSedDatabasePassword() != sedPwd.Password
                             || cur.IntegrationType != Settings.IntegrationType;
            // Changing a tracked period does not need a restart, only a refresh of the folder
            // lists.
            bool updateLists = cur.TrackedPeriodOut != Settings.TrackedPeriodOut
                               || cur.TrackedPeriodIn != Settings.TrackedPeriodIn;

            // The passwords go into the copy before it is serialized, so PopulateObject carries
            // them into cur.
            Settings.SetMelviliaDatabasePassword(melviliaPwd.Password);
            Settings.SetSedDatabasePassword(sedPwd.Password);
            // The abonent id is looked up again only when the organization changed. Otherwise the
            // value already in the copy is kept.
            if (cur.CurrentOrganizationId != Settings.CurrentOrganizationId)
                Settings.CurrentIdAbonent = DictionaryLogic.FindIdAbonentByOrg(Settings.CurrentOrganizationId);

            // PopulateObject writes every serialized value into the existing instance, so anything
            // holding SharedSettings.Current sees the new values. ObjectCreationHandling.Replace
            // makes nested objects and collections get replaced instead of merged or appended to.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(Settings), cur,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            SharedSettings.SaveToFile(true);

            // Updates the application resource so elements that take their font size from it pick
            // up the new value.
            Application.Current.Resources["MyFontSize"] = cur.AppFontSize;
            // Both flags are plain assignments. A save without connection or period changes
            // therefore resets them to false.
            SharedVariables.ForceShutdown = reconnect;
            SharedVariables.UpdateLists = updateLists;

            // Setting DialogResult closes the modal window and reports the save to the caller.
            DialogResult = true;
        }

        #endregion

        /// <summary>
        /// Запись параметров в SYSTEM_ITEMS текущей БД ИПО
        /// </summary>
        private void SaveStored()
        {
            using (var ctx = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
            {
                // SYSTEM_ITEMS is used as a single-row table: the first row is edited, and one is
                // created when the table is empty.
                System_Item it = ctx.System_Items.FirstOrDefault();
                if (it == null)
                {
                    it = new System_Item();
                    ctx.System_Items.Add(it);
                }

                it.AisMvUrl = Stored.ApkUrl;
                it.AisMvLogin = Stored.ApkLogin;
                // The APK password is taken from its password field, not from Stored.
                it.AisMvPassword = apkPwd.Password;
                it.ConnectionTimeoutMin = Stored.ConnectionTimeoutMin;
                it.GetPackagesIntervalSec = Stored.GetPackagesIntervalSec;
                it.EnableInFilesConvertation = Stored.EnableInFilesConvertation;
                it.AttachFilesConvertation = Stored.AttachFilesConvertation;
                it.SendAlias = Stored.SendAlias;
                it.SendAliasToOrg = Stored.SendAliasToOrg;

                it.DeliveryKindOaisName = Stored.DeliveryKindOaisName;
                it.DeliveryKindOaisIsn = Stored.DeliveryKindOaisIsn;
                // The First* properties of Stored map to the columns without the prefix.
                it.OaisAutoRegistrationCardName = Stored.FirstOaisAutoRegistrationCardName;
                it.OaisAutoRegistrationCardCode = Stored.FirstOaisAutoRegistrationCardCode;
                it.OaisAutoRegistrationDocGroupName = Stored.FirstOaisAutoRegistrationDocGroupName;
                it.OaisAutoRegistrationDocGroupCode = Stored.FirstOaisAutoRegistrationDocGroupCode;
                it.SecondOaisAutoRegistrationCardName = Stored.SecondOaisAutoRegistrationCardName;
                it.SecondOaisAutoRegistrationCardCode = Stored.SecondOaisAutoRegistrationCardCode;
                it.SecondOaisAutoRegistrationDocGroupName = Stored.SecondOaisAutoRegistrationDocGroupName;
                it.SecondOaisAutoRegistrationDocGroupCode = Stored.SecondOaisAutoRegistrationDocGroupCode;
                it.OaisEnableManualRegistration = Stored.OaisEnableManualRegistration;
                it.ShowOaisAlerts = Stored.ShowOaisAlerts;
                it.SpecialSelectedApName = Stored.SpecialSelectedApName;
                it.SpecialSelectedApSmdoCode = Stored.SpecialSelectedApSmdoCode;

                it.IsSendToAdmin = Stored.IsSendToAdmin;
                it.AdminEmailFrom = Stored.AdminEmailFrom;
                it.AdminEmailLogin = Stored.AdminEmailLogin;
                // The mail password is encrypted with SettingsLogic.EncryptString before it is
                // stored.
                it.AdminEmailPassword = SettingsLogic.EncryptString(mailPwd.Password);
                it.AdminServerSmtp = Stored.AdminServerSmtp;
                it.AdminServerSmtpPort = Stored.AdminServerSmtpPort;
                it.AdminServerPop = Stored.AdminServerPop;
                it.AdminServerPopPort = Stored.AdminServerPopPort;
                it.AdminEmailServerSmdoTo = Stored.AdminEmailServerSmdoTo;

                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// errors is the text collected by WaitWindow and is shown as is.
        /// </summary>
        private static void ShowCheckResult(bool online, string errors)
        {
            if (online)
                EdMessageBox.ShowInfo("Подключение выполнено успешно.", "Проверка подключения");
            else
                EdMessageBox.ShowError(errors, "Проверка подключения");
        }

        /// <summary>
        /// Объекты настроек не извещают об изменениях: привязки перечитываются заново
        /// </summary>
        private void RefreshBindings()
        {
            // Assigning the same object again would not re-evaluate anything, so the DataContext
            // is cleared first to force every binding to read its source anew.
            DataContext = null;
            DataContext = this;
        }
    }
}
