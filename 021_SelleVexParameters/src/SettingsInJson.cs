using System.Data.Common;
using SylaVia;

namespace SelleVex.Parameters
{

    /// <summary>
    /// Параметры приложения.
    /// </summary>
    public sealed class SettingsInJson
    {

        internal SettingsInJson()
        {

        }
        /// <summary>
        /// Вид информационной интеграции (Auto/Manual)
        /// </summary>
        public IntegrationKind IntegrationType { get; set; } = IntegrationKind.Автомат;


        /// <summary>
        /// Вид интеграции (Auto/Manual) [текст]
        /// </summary>
        public string IntegrationKindStr => System.Enum.GetName(typeof(IntegrationKind), IntegrationType);

        /// <summary>
        /// Кол-во дней, которые будут проверяться в подгружаемых почтовых адресах.
        /// </summary>
        public int TrackedPeriodOut { get; set; } = 30; //by default

        /// <summary>
        /// Кол-во дней, подлежащих проверке в журнале регистрации.
        /// </summary>
        public int TrackedPeriodIn { get; set; } = 30; //by default

        /// <summary>
        /// Проверять доступность хоста и порта
        /// </summary>
        public bool UsePingAndPortChecks { get; set; } = false;

        /// <summary>
        /// Сервер ИПО.
        /// </summary>
        public string MelviliaDatabaseServer { get; set; } = string.Empty;

        /// <summary>
        /// База ИПО.
        /// </summary>
        public string MelviliaDatabaseName { get; set; } = string.Empty;


        /// <summary>
        /// Подавлять окна оповещений?
        /// </summary>
        public bool SuppressAlerts { get; set; } = true;


        /// <summary>
        /// Пользователь ИПО.
        /// </summary>
        public string MelviliaDatabaseLogin { get; set; } = string.Empty;

        /// <summary>
        /// Пароль ИПО.
        /// </summary>
        public string MelviliaDatabasePassword { get; set; } = string.Empty;

        /// <summary>
        /// Скрывать ИПО при запуске: сворачивать в трэй.
        /// </summary>
        public bool LaunchHidden { get; set; } = false;

        /// <summary>
        /// Таймаут оповещения о недоставленных сообщениях.
        /// </summary>
        public int NotificationTimeout { get; set; } = 1;

        /// <summary>
        /// Размер шрифта во внутреннем окне.
        /// </summary>
        public double AppFontSize { get; set; } = 12d;

        /// <summary>
        /// Выбранная иконка.
        /// 0: ИПО(коробка)
        /// 1: Письмо
        /// 2: Характерный номер телефона
        /// </summary>
        public int IconSet { get; set; } = 0;

        /// <summary>
        /// Проверять наличие обновлений при запуске.
        /// </summary>
        public bool CheckForUpdatesOnStartup { get; set; } = false;

        /// <summary>
        /// Использовать сортировку по дате и времени регистрации для группы документов "Поступающие".
        /// </summary>
        public bool UseSedSortForDocGroup { get; set; } = false;


        /// <summary>
        /// Заполнять адрес в организации.
        /// </summary>
        public bool FillAdrToOrganizSpr { get; set; } = false;


        /// <summary>
        /// Завершать процесс при закрытии главного окна.
        /// </summary>
        public bool ShutdownOnClose { get; set; } = true;

        /// <summary>
        /// Отображать ошибки, связанные с отправкой пакетов.
        /// </summary>
        public bool ShowErrorsBySenderTask { get; set; } = false;

        /// <summary>
        /// Присобачивать созданный электронный вариант оригинала (доп.документ с типом "Оригинал") 
        /// к документу с оригинальными файлами.
        /// </summary>
        public bool AssignOriginalInElectronicForm { get; set; } = false;

        /// <summary>
        /// Включить расширеное логирование.
        /// </summary>
        public bool EnableExtendedLog { get; set; } = false;

        /// <summary>
        /// Включить предпросмотр файлов.
        /// </summary>
        public bool EnableFilePreview { get; set; } = false;



        /// <summary>
        /// Использовать файл "Office.ini".
        /// </summary>
        public bool UseOfficeIni { get; set; } = true;

        /// <summary>
        /// Сервер sed.
        /// </summary>
        public string SedDatabaseServer { get; set; } = string.Empty;

        /// <summary>
        /// База sed.
        /// </summary>
        public string SedDatabaseOwner { get; set; } = string.Empty;


        /// <summary>
        /// Пользователь sed.
        /// </summary>
        public string SedDatabaseLogin { get; set; } = string.Empty;

        /// <summary>
        /// Пароль sed.
        /// </summary>
        public string SedDatabasePassword { get; set; } = string.Empty;

		/// <summary>
		/// Способ доставки.
		/// </summary>
		public string DeliveryKindName { get; set; } = string.Empty;

		/// <summary>
		/// Способ доставки.
		/// </summary>
		public int DeliveryKindIsn { get; set; } = 0;


        /// <summary>
        /// Текущая организация (Наименование).
        /// </summary>
        public string CurrentOrganizationName { get; set; } = string.Empty;

        /// <summary>
        /// Текущая организация (Идентификатор СИП).
        /// </summary>
        public string CurrentOrganizationId { get; set; } = string.Empty;

        /// <summary>
        /// Текущий абонент.
        /// </summary>
        public string CurrentIdAbonent { get; set; } = string.Empty;

        /// <summary>
        /// Записывать резолюцию автоматически при регистрации документов, поступивших в ИПО.
        /// По умолчанию TRUE.
        /// </summary>
        public bool WriteNoteOnRegistration { get; set; } = true;

        /// <summary>
        /// Не добавлять новый [комментарий] при обновлении данных организации
        /// (наименование, адреса, телефон, факс и т.д.) в справочнике "Адресаты и корреспонденты".
        /// </summary>
        public bool NotAddNewOrganization { get; set; } = false;

        /// <summary>
        /// После успешной обработки входящего файла открывать карточку регистрации документа в eDeloOffice автоматически.
        /// </summary>
        public bool OpenRcInDeloAfterSuccessRegistration { get; set; } = true;

        /// <summary>
        /// Подсказывать, в случае когда откачали больше 8 Гб № 19162 
        /// </summary>
        public int MelviliaDbOverSizeWarning { get; set; } = 8;

        /// <summary>
        /// Текущий вид документа.
        /// </summary>
        public string CurrentRubric { get; set; } = string.Empty;

        /// <summary>
        /// Состав файлов вида документа.
        /// 1 - Отдельными файлами.
        /// 2 - Одним файлом.
        /// 3 - Файл в который входят несколько документов.
        /// </summary>
        public int CurrentConsist { get; set; } = 1;


        /// <summary>
        /// Текущий допуск.
        /// </summary>
        public string CurrentSecurityName { get; set; } = string.Empty;

        /// <summary>
        /// Текущий допуск (Идентификатор).
        /// </summary>
        public int CurrentSecurityIsn { get; set; } = 0;

        /// <summary>
        /// Текущее направление передачи (Вертекс).
        /// </summary>
        public string CurrentAdditionalDocLinkName { get; set; } = string.Empty;

        /// <summary>
        /// Текущее направление передачи (Идентификатор вертекса).
        /// </summary>
        public int CurrentAdditionalDocLinkIsn { get; set; } = 0;


        /// <summary>
        /// Текущий корреспондент (Парное направление передачи).
        /// </summary>
        public string CurrentAdditionalDocPareLinkName { get; set; } = string.Empty;


        /// <summary>
        /// Текущий корреспондент (Идентификатор выбранного Парного направления передачи).
        /// </summary>
        public int CurrentAdditionalDocPareLinkIsn { get; set; } = 0;

        /// <summary>
        /// Текущая Группа вида дополнительного документа (Вертекс).
        /// </summary>
        public string CurrentAdditionalDocGroupName { get; set; } = string.Empty;
        /// <summary>
        /// Текущая Группа вида дополнительного документа (Код).
        /// </summary>
        public string CurrentAdditionalDocGroupDCode { get; set; } = string.Empty;

        /// <summary>
        /// Вид (Дополнительных документов) из справочника "Классификатор видов СЭД" по умолчанию.
        /// </summary>
        public string DefaultAdditionalDocRubric { get; set; } = string.Empty;

        private string _defaultAdditionalDocRubricIndexCode = "0";

        /// <summary>
        /// Регистрация документов, получаемых в процессе обработки входящих дополнительных документов: Карточка.
        /// </summary>
        public string CardForAddDocumentsRegistrationName { get; set; } = string.Empty;

        /// <summary>
        /// Регистрация документов, получаемых в процессе обработки входящих дополнительных документов: Код Карточки.
        /// </summary>
        public string CardForAddDocumentsRegistrationDCode { get; set; } = string.Empty;

        /// <summary>
        /// Регистрация документов, получаемых в процессе обработки входящих дополнительных документов: Группа документов.
        /// </summary>
        public string DocGroupForAddDocumentsRegistrationName { get; set; } = string.Empty;

        /// <summary>
        /// Регистрация документов, получаемых в процессе обработки входящих дополнительных документов: Код Группы документов.
        /// </summary>
        public string DocGroupForAddDocumentsRegistrationDCode { get; set; } = string.Empty;



        /// <summary>
        /// Интеграция со справочником ОУ: Адрес Веб-сервиса.
        /// </summary>
        /// <remarks>переименован из settinhs.json</remarks>
        public string ActualDictionaryWebServiceAddress { get; set; } = "203.0.113.30:8080";

        /// <summary>
        /// Интеграция с НСИ: хранит значения "IdSystem IP"(IP адрес) последней интеграции.
        /// </summary>
        public string NSIIdentifier = string.Empty;

        /// <summary>
        /// Справочник "Организация" АИС СЭД "Электронное дело": Наименование корневой вершины.
        /// </summary>
        public string DictionaryOrganizationSedVertexName { get; set; } = "Корень справочника";

        /// <summary>
        /// Справочник "Организация" АИС СЭД "Электронное дело": Код корневой вершины.
        /// </summary>
        public string DictionaryOrganizationSedVertexCode { get; set; } = "0.";

        /// <summary>
        /// Показывать не существующие в СЭД регистрации организации.
        /// </summary>
        public bool ShowOrganizationsThatNotExistInSed { get; set; } = false;

        /// <summary>
        /// Справочник "Обработка" АИС СЭД "Электронное дело": Наименование корневой вершины.
        /// </summary>
        public string DictionaryAdminProcSedVertexName { get; set; } = "Корень справочника";

        /// <summary>
        /// Справочник "Обработка" АИС СЭД "Электронное дело": Код корневой вершины.
        /// </summary>
        public string DictionaryAdminProcSedVertexCode { get; set; } = "0.";

        #region SettingsMelviliaConfig.Ini

        /// <summary>
        /// Только для Сопряжения США Нет(null) - Да(True) - Нет(False).
        /// </summary>
        public bool? ShowOnlyForSo { get; set; }

        /// <summary>
        /// Источник обновлений для локального обновления [Папка].
        /// </summary>
        public string LocalUpdateSource { get; set; }

        private int _FileBlockLen;

        /// <summary>
        /// Длина блока (за одно обращение) из ИС СМЭВ, МБ.
        /// 30 - по умолчанию.
        /// </summary>
        public int FileBlockLen
        {
            get
            {
                return _FileBlockLen == 0 ? 30 : _FileBlockLen;
            }
            set
            {
                _FileBlockLen = value;
            }
        }

        /// <summary>
        /// Длина блока (за одно обращение) байты.
        /// </summary>
        /// <returns>Кол-во байт.</returns>
        public int GetFileBlockLen()
        {
            return FileBlockLen * 1024 * 1024;
        }
        /// <summary>Автоудаление обработанных писем</summary>
        public bool AutoDelete_Enabled { get; set; }

        private int _AutoDelete_LastMonfs;

        /// <summary>Срок: кол-во месяцев</summary>
        public int AutoDelete_LastMonfs
        {
            get
            {
                return !(_AutoDelete_LastMonfs >= 0 && _AutoDelete_LastMonfs <= 12) ? 1 : _AutoDelete_LastMonfs;
            }
            set { _AutoDelete_LastMonfs = value; }
        }

        /// <summary>Способ подключения к базе СЭД</summary>
        public DbApi SedIsGrafApi { get; set; }


        /// <summary>
        /// Удалять.
        /// </summary>
        public bool DeleteFilesAfterReg { get; set; } = false;

        /// <summary>
        /// Добавлять журнал на ДОК.Оригинал.
        /// </summary>
        public bool AddJournalForOrigInEVid { get; set; } = false;

        /// <summary>
        /// Отправлять документы только с определенными ЭП:
        /// false - Нет
        /// true - Да
        /// </summary>
        public bool SendOnlySomeSigns { get; set; } = false;

        /// <summary>
        /// Проверять подписи документов на подпись:
        /// false - Нет
        /// true - Да
        /// </summary>
        public bool CheckDocOutSigns { get; set; } = false;

        /// <summary>
        /// Проверять подписи документов при регистрации:
        /// false - Нет
        /// true - Да
        /// </summary>
        public bool CheckDocInSigns { get; set; } = false;

        /// <summary>
        /// Проверка актуальности СОС при запуске
        /// </summary>
        public bool CheckCrlOnStart { get; set; } = false;

        /// <summary>
		/// Серийный номер ЭП
		/// </summary>
		public string CfsSerial { get; set; }

        /// <summary>
        /// Имя владельца ЭП
        /// </summary>
        public string CfsHolder { get; set; }

        /// <summary>
        /// Выбранные УЦ
        /// </summary>
        public string[] ACsForCfs { get; set; }

        /// <summary>
        /// ЭП НКИ
        /// </summary>
        public bool CfsIsNki { get; set; }

        /// <summary>
        /// ЭП на ГОСТ-Р
        /// </summary>
        public bool CfsIsIdk { get; set; }

        /// <summary>
        /// Вид ЭП
        /// </summary>
        public string SignKind { get; set; }

        /// <summary>
        /// Идентификатор вида ЭП
        /// </summary>
        public int SignKindIsn { get; set; }
        

        /// <summary>
        /// Текущее направление передачи (Вертекс).
        /// </summary>
        public string CurrentLinkName { get; set; }

        /// <summary>
        /// Текущее направление передачи (Идентификатор вертекса).
        /// </summary>
        public int CurrentLinkIsn { get; set; }

        /// <summary>
        /// Текущий корреспондент (Парное направление передачи).
        /// </summary>
        public string CurrentPareLinkName { get; set; }

        /// <summary>
        /// Текущий корреспондент (Идентификатор выбранного Парного направления передачи).
        /// </summary>
        public int CurrentPareLinkIsn { get; set; }


        /// <summary>
        /// Предыдущее направление передачи (Вертекс).
        /// </summary>
        public string PreviousLinkName { get; set; }

        /// <summary>
        /// Предыдущее направление передачи (Идентификатор вертекса).
        /// </summary>
        public int PreviousLinkIsn { get; set; }


        /// <summary>
        /// Предыдущий корреспондент (Парное направление передачи).
        /// </summary>
        public string PreviousPareLinkName { get; set; }

        /// <summary>
        /// Предыдущий корреспондент (Идентификатор выбранного Парного направления передачи).
        /// </summary>
        public int PreviousPareLinkIsn { get; set; }

        /// <summary>
        /// Индекс классификаторного кода Вид (Дополнительных документов) по умолчанию.
        /// </summary>
        public string DefaultAdditionalDocRubricIndexCode
        {
            get { return _defaultAdditionalDocRubricIndexCode; }
            set
            {

                if (value == string.Empty)
                    _defaultAdditionalDocRubricIndexCode = "0";
                else
                    _defaultAdditionalDocRubricIndexCode = value;
            }
        }

        #endregion

        #region Config.ini > Параметры подключения к БД

        /// <summary>
        /// id пользователя для входа в систему.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Не отображать закрытые записи 
        /// Нет(0) - Да(1).
        /// </summary>
        public bool DontShowInactiveRecords { get; set; }

        /// <summary>
        /// Отображать только актуальные записи
        /// Нет(0) - Да(1).
        /// </summary>
        public bool ShowOnlyRealRecords { get; set; }

        #endregion

        /// <summary>
        /// Установить пароль ИПО.
        /// </summary>
        /// <param name="input"></param>
        public void SetMelviliaDatabasePassword(string input)
        {
            MelviliaDatabasePassword = SettingsLogic.EncryptString(input);
        }

        /// <summary>
        /// Получить пароль ИПО.
        /// </summary>
        public string GetMelviliaDatabasePassword()
        {
            return SettingsLogic.DecryptString(MelviliaDatabasePassword);
        }

        /// <summary>
        /// Установить пароль sed.
        /// </summary>
        /// <param name="input"></param>
        public void SetSedDatabasePassword(string input)
        {
            SedDatabasePassword = SettingsLogic.EncryptString(input);
        }

        /// <summary>
        /// Получить пароль sed.
        /// </summary>
        public string GetSedDatabasePassword()
        {
            return SettingsLogic.DecryptString(SedDatabasePassword);
        }

        /// <summary>
        /// Получить строку подключения для подключения к БД ИПО.
        /// </summary>
        public string GetMelviliaConStr()
        {
            var builder = new DbConnectionStringBuilder();
            builder["Data Source"] = MelviliaDatabaseServer;
            builder["Initial Catalog"] = MelviliaDatabaseName;
            builder["User Id"] = MelviliaDatabaseLogin;
            builder["Password"] = GetMelviliaDatabasePassword();
            builder["Provider"] = "SqlOleDb";
            return builder.ConnectionString;
        }
    }
}
