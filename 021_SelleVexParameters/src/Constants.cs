namespace SelleVex.Parameters
{
    /// <summary>
    /// Константы.
    /// </summary>
    public static class Constants
    {

        /// <summary>
        /// Версия ПО.
        /// </summary>
        public static string SOFTWARE_VERSION { get; set; }

        /// <summary>
        /// Полная Версия ПО.
        /// </summary>
        public static string SOFTWARE_VERSION_FULL { get; set; }

        /// <summary>
        /// Дата сборки ПО.
        /// </summary>
        public static string SOFTWARE_BUILD_DATE { get; set; }

        /// <summary>
        /// Идентификатор отправителя (система-источник).
        /// Информационная часть пакета данных (атрибут Sys_id конверта).
        /// </summary>
        public const string Sys_id = "SMDO_SYS_ID_PLACEHOLDER";

        /// <summary>
        /// Идентификатор текущего абонента для тестов.
        /// </summary>
        public const string CurrentIdAbonentForTests = "ABONENT_ID_PLACEHOLDER";

        /// <summary>
        /// Версия формата.
        /// </summary>
        public const string SMDO_FORMAT_VERSION = "SDIP-2.1.1";

        /// <summary>
        /// Максимальное количество вложенных файлов в сообщение.
        /// </summary>
        public const int MAXIMUM_FILE_COUNT = 20;

        /// <summary>
        /// Макс. размер всех вложенных в сообщение файлов.
        /// </summary>
        public const int MAXIMUM_TOTAL_FILE_SIZE_MB = 1000;

        /// <summary>
        /// Организация ОАИС.
        /// </summary>
        public const string ORG_OAIS = "Orgoais";

        /// <summary>
        /// Вид Документа ОАИС.
        /// </summary>
        public const string VERTEX_OAIS_DOC_TYPES = "ОАИС_Типы сообщений";

        /// <summary>
        /// Организация Единого окна.
        /// </summary>
        public const string ORG_ONE_WINDOW = "s_window";

        /// <summary>
        /// Организация Единого окна 2.
        /// </summary>
        public const string ORG_ONE_WINDOW2 = "OneWin";

        /// <summary>
        /// Наименование ИПО.
        /// </summary>
        public const string SYSTEM_NAME = "Система автоматизации делопроизводства и электронного документооборота «Электронное ДЕЛО» с использованием интеграционного программного обеспечения «Электронное ДЕЛО - СМДО»";

        /// <summary>
        /// Версия Elog под версию Минцифры.
        /// </summary>
        public const string SYSTEM_DETAILS = "20";

        /// <summary>
        /// Кол-во миллисекунд в 1 минуте. Используется для задания интервала проверки сообщений.
        /// </summary>
        public const int MILLISECONDS_IN_MINUTE = 60000;

        #region Имена файлов

        /// <summary>
        /// Старый файл настроек.
        /// </summary>
        public const string FILE_NAME_SETTINGS_OLD = "Settings.set";

        /// <summary>
        /// Старый файл настроек backup.
        /// </summary>
        public const string FILE_NAME_SETTINGS_OLD_BACKUP = "setcopy";

        /// <summary>
        /// Справочники.
        /// </summary>
        public const string FILE_NAME_DICTIONARY_NCES = "dictionaryData.xml";

        /// <summary>
        /// Справочники.
        /// </summary>
        public const string FILE_NAME_DICTIONARY_NCES_ARCHIVE = "dictionaryData.zip";

        /// <summary>
        /// Дополнительные материалы.
        /// </summary>
        public const string FILE_NAME_ADD_DOCUMENTS_INFO = "СМДО_Доп_материалы.txt";

        #endregion


        #region Имена папок
        /// <summary>
        /// Логи.
        /// </summary>
        public const string FOLDER_NAME_LOGS = "LOGS";

        /// <summary>
        /// Временная папка для файлов конвертов.
        /// </summary>
        public const string FOLDER_NAME_TEMP = "TEMP";

        /// <summary>SEND
        /// Папка формирования пакетов ответов.
        /// </summary>
        public const string FOLDER_NAME_SEND = "SEND";

        /// <summary>SEND_OAIS
        /// Папка формирования пакетов ответов для оаис.
        /// </summary>
        public const string FOLDER_NAME_SEND_OAIS = "SEND_OAIS";

        /// <summary>
        /// Папка экспорта карточек.
        /// </summary>
        public const string FOLDER_NAME_EXPORT = "EXPORT";

        /// <summary>
        /// Папка архива XML.
        /// </summary>
        public const string FOLDER_NAME_DATA = "DATA";

        /// <summary>
        /// Папка временного хранения отправленных пакетов.
        /// </summary>
        public const string FOLDER_NAME_TRASH = "TRASH";

        /// <summary>
        /// Папка "Dict".
        /// </summary>
        public const string FOLDER_NAME_DICT = "DICT";

        /// <summary>
        /// Папка "MAIL"
        /// </summary>
        public const string FOLDER_NAME_MAIL = "MAIL";

        /// <summary>
        /// Папка "NOTICE"
        /// </summary>
        public const string FOLDER_NAME_NOTICE = "NOTICE";

        /// <summary>
        /// Папка "UnloadExcel".
        /// </summary>
        public const string FOLDER_NAME_UNLOADEXCEL = "UnloadExcel";

        /// <summary>
        /// Папка "FILES"
        /// </summary>
        public const string FOLDER_NAME_FILES = "FILES";

        /// <summary>
        /// Папка "Dictionary"
        /// </summary>
        public const string FOLDER_NAME_DICTIONARY = "Dictionary";

        /// <summary>
        /// Папка "Organization"
        /// </summary>
        public const string FOLDER_NAME_ORGANIZATION = "Organization";

        /// <summary>
        /// Папка "DocumentKind"
        /// </summary>
        public const string FOLDER_NAME_DOCUMENTKIND = "DocumentKind";

        /// <summary>
        /// Папка "FileType"
        /// </summary>
        public const string FOLDER_NAME_FILETYPE = "FileType";

        /// <summary>
        /// Папка "IDAdminProc"
        /// </summary>
        public const string FOLDER_NAME_IDADMINPROC = "IDAdminProc";
        #endregion

        #region Значения частособлюдаемых строк

        /// <summary>
        /// AP
        /// </summary>
        public const string STRING_AP = "AP";

        /// <summary>
        /// Корень справочника в xml.
        /// </summary>
        public const string STRING_DICTIONARY_ROOT = "Корень справочника";

        /// <summary>
        /// СМДО
        /// </summary>
        public const string STRING_SMDO = "СМДО";

        #endregion


        public const string EMPTY_XML_VALUE = "<empty></empty>";

        #region Сообщения об ошибках СЭД

        /// <summary>
        /// Текст сообщения, если произошла общая ошибка сети.
        /// </summary>
        public const string SED_NETWORK_ERROR = "Общая ошибка сети";

        /// <summary>
        /// Текст сообщения, если произошла ошибка соединения.
        /// </summary>
        public const string SED_CONNECTION_ERROR = "Ошибка соединения";

        #endregion

        ///<summary>Неизменяемое значение вида доп.материалов</summary>
        public const string AddDocumentsRubricParentName = "СМДО_Виды доп.материалов";

        ///<summary> Максимальное кол-во предложений отправки получателям в одном пакете </summary>
        public static readonly int MAXIMUM_NUMBER_OF_RECIPIENTS_IN_ONE_PACKAGE = 100;

        ///<summary> Максимальное кол-во приложенных ЭЦП к одному документу</summary>
        public static readonly int MAX_EDS_COUNT_IN_DOCUMENT = 20;

        /// <summary>
        /// Таймаут опроса почтового ящика (милисекунды). 300000 миллисекунд = 5 минут
        /// </summary>
        public static readonly int MAILBOX_CONNECTION_PERIOD = 300000;

        /// <summary>
        /// Число попыток закачки файлов из СМДО (кол-во).
        /// </summary>
        public const int FileDownloadAttempts = 20;
    }
}
