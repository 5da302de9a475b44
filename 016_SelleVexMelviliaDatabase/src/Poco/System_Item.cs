using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Системные данные
    /// </summary>
    [Table("SYSTEM_ITEMS")]
    public sealed class System_Item : BaseAuditableEntity
    {
        /// <summary>
        /// УРЛ адрес АИС МВ
        /// </summary>
        [Column("AIS_MV_URL")]
        public string AisMvUrl { get; set; }
        /// <summary>
        /// Логин в АИС МВ
        /// </summary>
        [Column("AIS_MV_LOGIN")]
        public string AisMvLogin { get; set; }
        /// <summary>
        /// Пароль в АИС МВ
        /// </summary>
        [Column("AIS_MV_PASSWORD")]
        public string AisMvPassword { get; set; }
        /// <summary>
        /// Время ожидания подключения к серверу АИС МВ
        /// </summary>
        public int ConnectionTimeoutMin { get; set; }
        /// <summary>
        /// Период запроса пакетов с сервера АИС МВ
        /// </summary>
        public int GetPackagesIntervalSec { get; set; }
        /// <summary>
        /// Разрешить автоматическую загрузку пакетов с сервера АИС МВ при запуске приложения
        /// </summary>
        public bool AllowAutoDownloading { get; set; }
        /// <summary>
        /// Значение вид доставки ОАИС входящих документов
        /// </summary>
        public string DeliveryKindOaisName { get; set; }
        /// <summary>
        /// Значение вид доставки ОАИС входящих документов
        /// </summary>
        public int DeliveryKindOaisIsn { get; set; }
        /// <summary>
        /// Карточка регистрации ОАИС входящих документов
        /// </summary>
        public string OaisAutoRegistrationCardName { get; set; }
        /// <summary>
        /// Карточка регистрации ОАИС входящих документов
        /// </summary>
        public string OaisAutoRegistrationCardCode { get; set; }
        /// <summary>
        /// Вид документа ОАИС входящих документов
        /// </summary>
        public string OaisAutoRegistrationDocGroupName { get; set; }
        /// <summary>
        /// Вид документа ОАИС входящих документов
        /// </summary>
        public string OaisAutoRegistrationDocGroupCode { get; set; }
        /// <summary>
        /// Разрешить ручную регистрацию документов
        /// </summary>
        public bool OaisEnableManualRegistration { get; set; }
        /// <summary>
        /// Отображать всплывающие сообщения в Добавить новое входящее сообщение
        /// </summary>
        public bool ShowOaisAlerts { get; set; }
        /// <summary>
        /// Карточка регистрации для дополнительной автоматической регистрации ОАИС входящих документов
        /// </summary>
        public string SecondOaisAutoRegistrationCardName { get; set; }
        /// <summary>
        /// Карточка регистрации для дополнительной автоматической регистрации ОАИС входящих документов
        /// </summary>
        public string SecondOaisAutoRegistrationCardCode { get; set; }
        /// <summary>
        /// Группа документов для дополнительной автоматической регистрации ОАИС входящих документов
        /// </summary>
        public string SecondOaisAutoRegistrationDocGroupName { get; set; }
        /// <summary>
        /// Группа документов для дополнительной автоматической регистрации ОАИС входящих документов
        /// </summary>
        public string SecondOaisAutoRegistrationDocGroupCode { get; set; }
        /// <summary>
        /// Код выбранного аппарата для ПЭДО комплекта
        /// </summary>
        public string SpecialSelectedApSmdoCode { get; set; }
        /// <summary>
        /// Наименование выбранного аппарата для ПЭДО комплекта
        /// </summary>
        public string SpecialSelectedApName { get; set; }
        /// <summary>
        /// Необходимо ли отправлять уведомления на почту администратору
        /// </summary>
        public bool IsSendToAdmin { get; set; }
        /// <summary>
        /// Адрес с которого отправить
        /// </summary>
        public string AdminEmailFrom { get; set; }
        /// <summary>
        /// Логин
        /// </summary>
        public string AdminEmailLogin { get; set; }
        /// <summary>
        /// Пароль
        /// </summary>
        public string AdminEmailPassword { get; set; }
        /// <summary>
        /// Почтовый сервер(SMTP) администратора
        /// </summary>
        public string AdminServerSmtp { get; set; }
        /// <summary>
        /// Порт
        /// </summary>
        public int AdminServerSmtpPort { get; set; }
        /// <summary>
        /// Почтовый сервер(POP) администратора
        /// </summary>
        public string AdminServerPop { get; set; }
        /// <summary>
        /// Порт
        /// </summary>
        public int AdminServerPopPort { get; set; }
        /// <summary>
        /// Почтовый адрес для получения уведомления от ИПО СМДО
        /// </summary>
        public string AdminEmailServerSmdoTo { get; set; }
        /// <summary>
        /// Переключатель
        /// </summary>
        public int Semaphore { get; set; }
    }
}
