namespace SELLEVEX
{
    /// <summary>Перечисление видов таблицы.</summary>
    public enum TableKind 
    {
        /// <summary>Исходящие сообщения.</summary>
        out_message,
        /// <summary>Входящие сообщения.</summary>
        in_message,
        /// <summary>Входящие квитанции об ошибке.</summary>
        in_receipt_failed
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет вид задачи процесса.</summary>
    public enum TheadKind
    {
        /// <summary>Задача получения включает загрузку входящих документов, обработку квитанций и смены статусов документов исходящих сообщений.</summary>
        ActivityUpdaterTask = 1,
        /// <summary>Задача автоматической отправки и регистрации включает автоматическую регистрацию входящих документов и автоматическую отправку квитанций подтверждения и квитанций о доставке.</summary>
        AutoSendAndRegister = 2,
        /// <summary>Задача получения пакетов.</summary>
        PackageReceiverTask = 3,
        /// <summary>Задача отправления и статуса пакетов.</summary>
        PackageSenderTask = 4
    }
}


namespace SELLEVEX
{
    /// <summary>Перечисление видов папок выводимых на экран.</summary>
    public enum FolderKinds
    {
        /// <summary>Вывести на отправку</summary>
        _010_OutToSend = 0,
        /// <summary>В процессе отправки</summary>
        _020_OutSending = 1,
        /// <summary>Отправленные</summary>
        _030_OutAllSent = 2,
        /// <summary>Не доставленные</summary>
        _040_OutAllSentNotDeliv = 3,
        /// <summary>Доставленные на узел</summary>
        _050_OutAllSentDelivDisp = 4,
        /// <summary>Доставленные на узел с ошибкой</summary>
        _060_OutAllSentDelivDispErr = 5,
        /// <summary>Доставленные получателям</summary>
        _070_OutAllSentDelivAddr = 6,
        /// <summary>Доставленные получателям с ошибкой</summary>
        _080_OutAllSentDelivAddrErr = 7,
        /// <summary>Зарегистрированные</summary>
        _090_OutAllSentRegistered = 8,
        /// <summary>Отклоненные получателем</summary>
        _100_OutAllSentRefused = 9,
        /// <summary>Требующие регистрации</summary>
        _110_InToRegister = 10,
        /// <summary>Зарегистрированные входящие</summary>
        _120_InRegistered = 11,
        /// <summary>Отклоненные получателями исходящих</summary>
        _130_InRefusedDelivery = 12,
        /// <summary>Отклоненные отправителем входящих</summary>
        _140_InRefusedRegistration = 13,
        /// <summary>Документы с ошибкой</summary>
        _150_InErrorDocuments = 14,
        /// <summary>Квитанции с ошибкой</summary>
        _160_InErrorReceipts = 15,
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет вид источника изменения статуса документа seal_status_kind_id.</summary>
    public enum RequestOwner : byte
    {
        /// <summary>Документ.</summary>
        Документ,
        /// <summary>Квитанция.</summary>
        Квитанция
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет режим очишения кеша.</summary>
    internal enum ClearMode
    {
        /// <summary>Автоматический режим.</summary>
        Auto = 0,
        /// <summary>Пользовательский режим.</summary>
        User = 1
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет способ формирования пакета.</summary>
    internal enum UnloadKind
    {
        /// <summary>Пакет включает файлы и ЭЦП.</summary>
        [System.ComponentModel.Description("файлы и ЭЦП")]
        full,
        /// <summary>Пакет не включает ЭЦП.</summary>
        [System.ComponentModel.Description("файлы без ЭЦП")]
        nsig
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет вид зоны.</summary>
    public enum ZoneKinds
    {
        /// <summary>Зона исходящих документов.</summary>
        _0_Исходящие,
        /// <summary>Зона входящих документов.</summary>
        _1_Входящие,
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет вид значка приложения.</summary>
    public enum AppIconKind
    {
        /// <summary>Обычный значок.</summary>
        Normal_1 = 1,
        /// <summary>Значок предупреждения.</summary>
        Warning_2 = 2,
        /// <summary>Значок ошибки.</summary>
        Error_3 = 3
    }
}


namespace SELLEVEX
{
    /// <summary>Перечисление типов передаваемых параметров.</summary>
    enum ARG
    {
        /// <summary>Вывод информации в консоль для отладки.</summary>
        debug,
        /// <summary>Прерывание при проблемах с проверкой целостности словаря.</summary>
        spt,
        /// <summary>Загрузка данных СИ ЭП в профиль Документ.</summary>
        sapk,
        /// <summary>Считать ID оборудования из ключа и сравнить с записанным в базе данных ИПО СМДО для компьютера.</summary>
        kipp,
        /// <summary>Запуск программы в тестовом режиме.</summary>
        devmode,
        /// <summary>Установка параметра авторегистрации входящих документов, от которых не требуется подтверждение учтенности.</summary>
        sats,
        /// <summary>Выбор iconics для программы.</summary>
        hvw,
        /// <summary>Действия с папкой в которую перемещают запомненные пути packageUnload.</summary>
        wod,
        /// <summary>Бэкап.</summary>
        dbak,
        /// <summary>Работа транспортного уровня через omMnu.</summary>
        omo,
        /// <summary>Логгирование sql запросов.</summary>
        logsql,
        /// <summary>Скачивание словарей с нуля. Удаление всех словарей в папке TEMP.</summary>
        remdg,
        /// <summary>Производить проверку пакетов.</summary>
        epp,
        /// <summary>Устанавливает для всех входящих док-тов из гос доставок признак "Требуется ознакомление"  1 - Требуется ознакомление,  2 - Подлежит рассмотрению, по умолчанию 1.</summary>
        apsk
    }
}


namespace SELLEVEX
{
    /// <summary>Представляет виды входов в программу.</summary>
    public enum InputKind
    {
        /// <summary>Вход по логину и паролю.</summary>
        PassLog,
        /// <summary>Вход по сертификату.</summary>
        Certifi,
        /// <summary>Вход по ключу.</summary>
        ByKey,
        /// <summary>Вход без параметров, без окна.</summary>
        InLine
    }
}
