using SylaVia;
using GarbeVio;

namespace SelleVex.Parameters
{
#if false // Вторая копия LicenseOptions; в сборке - LicenseOption_enum.cs
    #region Класс LicenseOptions - опции лицензионного ключа
    /// <summary>
    /// Опции, закодированные в содержимом лицензионного ключа
    /// </summary>
    public enum LicenseOptions
    {
        [System.ComponentModel.Description("a")]
        OaisTamIntegration,
        [System.ComponentModel.Description("b")]
        SmdoTransitInfo,
        [System.ComponentModel.Description("c")]
        MelviliaCl,
        [System.ComponentModel.Description("d")]
        MultipleSend,
        [System.ComponentModel.Description("e")]
        EdOnly,
        [System.ComponentModel.Description("f")]
        OaisMPIntegration,
        [System.ComponentModel.Description("g")]
        OaisAPIntegration,
        [System.ComponentModel.Description("h")]
        CryptoPack,
        [System.ComponentModel.Description("i")]
        OaisPlusIntegration,
        [System.ComponentModel.Description("k")]
        AppealIntergration
    }
    #endregion
#endif


    #region Класс IntegrationKind - созджение карточки - полуавтомат, автомат
    public enum IntegrationKind
    {
        Полуавтомат,
        Автомат
    }
    #endregion


    #region SharedVariables
    /// <summary>
    /// Версия 20.60: MelviliaSharedData разбит на три части
    /// SharedSettings - работа с файлами настроек (управление + динамические изменения из приложения при выполнении задачи отправки),
    /// SharedVariables - статический класс, содержит в себе все широко используемые параметры и константы.
    /// Причина - ранее все параметры в одном классе было неудобно отслеживать.
    /// </summary>
    public static class SharedVariables
    {
        #region Константы
        public const string ORG_NCES_BILLING_SYSTEM = "Org13388";
        public const string APPEAL_SO_ORG = "org25018";
        public const string APPEAL_RES_RASSM_OBR_FILE = "Результат рассмотрения обращения.txt";
        public const string so_cant_end_obr_msg_1 = "Обращение находится на контроле, завершение данного обращения через СМДО невозможно";
        public const string so_doc_is_not_registerable = "Документ относится к категории нерегистрируемых";
        public const string so_doc_and_zad_reg_is_not_support = "Система обращений не поддерживает регистрацию документов и заданий";
        public const string doc_ispol_1 = "Документ о исполнении";
        public const string doc_ispol_2 = "доставлен в систему";
        public const string AIS_NRPA_CODE = "Org12983"; // Организация в SMDO (должна быть на подстраховку и используется только в ИПО при приеме пакетов. В некоторых МПР из других ведомств пакеты могли сбиваться на эту организацию, что приводило к путанице.)

        public static readonly string[] APPEAL_ALLOW_EXTS = new[] { ".jpg", ".jpeg", ".png", ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".tif", ".tiff", ".rtf" };
        public static string[] AIS_NRPA_EXTS = new[] { ".doc", ".docx", ".pdf" }; // Расширения выходящих файлов в OAIS для этой рассылки

        public const string NCES_HEADER = "SMDO~1.0.0";

        public const int UserInactiveTimeInSeconds = 15;

        #endregion


        #region События, свойства, методы

        /// <summary>
        /// Произошло изменение 
        /// В качестве параметра передается последнее значение LoaderItem
        /// </summary>
        public static event System.EventHandler<LoaderItem> OnStreamOwnerChanged;

        /// <summary>
        /// Напоминалка-событие, что произошло изменение параметров загрузки документов
        /// </summary>
        public static event System.EventHandler<DownloadProgressItem> OnDownloadProgressChaged;


        /// <summary>
        /// В списке Администрирование - Задачи получения документов Появились новые пакеты документов
        /// </summary>
        public static event System.EventHandler OnNewPackagesReceived;

        /// <summary>
        /// Запрос всем на завершение работы в связи с обновлением приложения
        /// </summary>
        public static event System.EventHandler OnSuicideRequested;


        /// <summary>
        /// Плановый запуск продолжителен, то есть стартанул уже кто-то из пользователей.
        /// При этом верхняя панель Администрирование задачи получения при этом меняется на белых фон с именем опрашивающего,
        /// а кнопка опрос блокируется (ее нельзя нажать).
        /// Чтобы этого не происходило само при запуске (поиск новых сообщений) у кой-то учетной записи запущено плановое задание,
        /// свойство false отменяет это оповещение.
        /// </summary>
        public static bool Loaded { get; set; }

        public static bool CanRepeat { get; set; }

        /// <summary>
        /// Кто решил, что надо обратиться к ИПО и получить новые сообщения (о том, кто сейчас опрашивает почтовый слот)
        /// </summary>
        public static string WhoLoading { get; set; }

        public static void UpdateStreamOwnerChaged(LoaderItem li)
        {
            CanRepeat = li.UserId == SharedSettings.Current.UserId;
            WhoLoading = li.UserId == -1 ? null : string.Format("№{0} ({1})", li.UserId, li.Host);
            OnStreamOwnerChanged?.Invoke(null, li);
        }

        public static void UpdateDownloadProgressChanged(int max, int pos)
        {
            OnDownloadProgressChaged?.Invoke(null, new DownloadProgressItem(max, pos));
        }

        public static void RequestSuicide()
        {
            OnSuicideRequested?.Invoke(null, null);
        }

        /// <summary>
        /// Папка приложения - в ней исполняемый файл
        /// </summary>
        public static string ExecutableFolder { get; set; }

        /// <summary>
        /// Сохраняет текущее состояние признака "Не отображать оповещения."
        /// При запуске приложения всегда возвращается в состояние false.
        /// </summary>
        public static bool SuppressAlerts { get; private set; }

        /// <summary>
        /// Содержит признак OAIS: true - Пакет документов содержит ссылку для перехода в ОАИС «Т@мплан».
        /// на поставку отправлен электронный документ из САС ОАИС «Т@мплан».
        /// </summary>
        public static bool ContainsOAIS { get; set; }
        #endregion


        #region РЕГИСТРАЦИЯ

        /// <summary>
        /// Регистрационная группа, выбранная для регистрации входящего в окне регистрации
        /// </summary>
        public static EdDocGroupModel Registration_DocGroup { get; set; }

        /// <summary>
        /// Для регистрации входящего в окне регистрации: Номер регистрационной карточки
        /// </summary>
        public static string Registration_Card_Due { get; set; }

        /// <summary>
        /// Для регистрации входящего в окне регистрации: Isn созданной регистрационной карточки
        /// </summary>
        public static int Registration_Card_Isn { get; set; }

        private static string[] _registrationDepartmentDCodes;
        /// <summary>
        /// Коды подразделений, проставленные в качестве Кому для регистрации входящего в окне регистрации
        /// </summary>
        public static string[] RegistrationDepartmentDCodes
        {
            get
            {
                _registrationDepartmentDCodes = _registrationDepartmentDCodes ?? new string[0];
                return _registrationDepartmentDCodes;
            }
            set { _registrationDepartmentDCodes = value; }
        }

        private static int[] _registrationDepartmentIsns;
        /// <summary>
        /// Isn, проставленные в качестве Кому для регистрации входящего в окне регистрации
        /// </summary>
        public static int[] RegistrationDepartmentIsns
        {
            get
            {
                _registrationDepartmentIsns = _registrationDepartmentIsns ?? new int[0];
                return _registrationDepartmentIsns;
            }
            set { _registrationDepartmentIsns = value; }
        }

        /// <summary>
        /// Для регистрации входящего в окне регистрации: эл. документ
        /// </summary>
        public static bool Registration_IsEDoc { get; set; }

        /// <summary>
        /// В окне регистрации есть право на переадресацию
        /// </summary>
        public static bool AllowForward { get; set; }
        #endregion


        public static bool UnloadingIsBusy { get; set; }

        /// <summary>
        /// Текст в нижней строке состояния во время выгрузки документов
        /// </summary>
        public static string UnloadingStatusBarText { get; set; }

        /// <summary>
        /// Количество новых сообщений в папке "Новые" на момент проверки вновь поступивших документов (не в курсе - отображается в папках)
        /// </summary>
        public static int NewDocumentCount { get; set; }

        /// <summary>
        /// Есть новые пакеты для получения из Почтового слота - отображается в списке Администрирование - Задачи получения документов
        /// </summary>
        public static int ReceiverPackagesCount { get; set; }

        public static void RaiseOnNewPackagesReceived()
        {
            if (ReceiverPackagesCount > 0) OnNewPackagesReceived?.Invoke(null, null);
        }


        #region Служебное, тестирование, технические детали работы

        /// <summary>
        /// Доступность базы ИПО - есть ли связь с локальной базой ИПО
        /// </summary>
        public static bool MelviliaDbOffline { get; set; }

        /// <summary>
        /// Доступность базы СЭД - есть ли связь с базой, которая используется для настройки ИПО
        /// </summary>
        public static bool SedDbOffline { get; set; }

        /// <summary>
        /// Признак принудительного завершения работы
        /// </summary>
        public static bool ForceShutdown { get; set; }

        /// <summary>
        /// Устарело - востребованность обновления списков. В версии 19.4 вместо нее событие OnStreamOwnerChange
        /// </summary>
        public static bool UpdateLists { get; set; }

        /// <summary>
        /// Номер версии MELVILIA SQL схемы
        /// </summary>
        public static string MelviliaSqlVersion { get; set; }


        /// <summary>
        /// Используется только для вывода в лог файлы, где обычного режиме (версия 15.3 и выше) есть связь с API Eddocs
        /// </summary>
        public static bool IsSedDbVerGreatThan15_3 { get; set; }

        /// <summary>
        /// Признак назначения оригинала в электронной форме (только для СЭД версии 15.3 и выше)
        /// </summary>
        public static bool AssignOriginalInElectronicForm
        {
            get { return IsSedDbVerGreatThan15_3 ? SharedSettings.Current.AssignOriginalInElectronicForm : false; }
        }

        public static bool IsSendOais { get; set; } = true;

        #endregion


        #region Переменные с факультативом
        #region  Initialize():
        /// <summary>
        /// По условию при запуске вытягивает переменные из настроек SharedSettings.Current
        /// SuppressAlerts - не отображать оповещения
        /// </summary>
        public static void Initialize()
        {
            if (LicenseChecker.Contains_OAIS_TAM || LicenseChecker.Contains_OAIS_MPR)
            {
                SuppressAlerts = SharedSettings.Current.SuppressAlerts;
            } else
            {
                SuppressAlerts = false;
            }

        }
        #endregion

        #endregion

        #region Непонятные пока переменные
        public static int GetPackagesTimeoutMin { get; set; } // Значение в пределах 2..1800, не может быть <=1, изменяется внутренним алгоритмом
        public static int GetPackagesTimeoutMax = 1800;

        /// <summary>
        /// В заголовке документа naumen2 (NaumenFolder.xml) есть - атрибут NativeDocument дочернего элемента Attribute с меткой smdoDocPar со значением "Сопроводительное письмо" и включить ее
        /// </summary>
        public static bool HasSmdoDocPar { get; set; }
        #endregion
    }
    #endregion
}
