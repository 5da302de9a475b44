using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Модель таблицы системных настроек
	/// </summary>
	[Table("SYSTEM_ITEMS")]
	public sealed class System_Item : BaseAuditableEntity
	{
		/// <summary>
		/// Адрес АИС МВ
		/// </summary>
		[Column("AIS_MV_URL")]
		public string AisMvUrl { get; set; }

		/// <summary>
		/// Логин АИС МВ
		/// </summary>
		[Column("AIS_MV_LOGIN")]
		public string AisMvLogin { get; set; }

		/// <summary>
		/// Пароль АИС МВ
		/// </summary>
		[Column("AIS_MV_PASSWORD")]
		public string AisMvPassword { get; set; }

		/// <summary>
		/// Таймаут реконнекта к базе
		/// </summary>
		public int ConnectionTimeoutMin { get; set; }

		/// <summary>
		/// Интервал опроса входящих сообщений в секундах
		/// </summary>
		public int GetPackagesIntervalSec { get; set; }

		/// <summary>
		/// Признак конвертации вложений
		/// </summary>
		public FilesConvertationType EnableInFilesConvertation { get; set; } = FilesConvertationType.DontConvert;

		/// <summary>
		/// Признак конвертации вложений
		/// </summary>
		public AttachFilesType AttachFilesConvertation { get; set; } = AttachFilesType.DontAttach;

		/// <summary>
		/// Признак автоматической загрузки
		/// </summary>
		public bool AllowAutoDownloading { get; set; }

		/// <summary>
		/// Отправлять по псевдониму
		/// </summary>
		public SendAliasType SendAlias { get; set; } = SendAliasType.DontSend;

		/// <summary>
		/// Алиас для СМДО
		/// </summary>
		public string SendAliasToOrg { get; set; }

		/// <summary>
		/// Вид доставки по умолчанию (ОАИС)
		/// </summary>
		public string DeliveryKindOaisName { get; set; }

		/// <summary>
		/// Идентификатор вида доставки по умолчанию (ОАИС)
		/// </summary>
		public int DeliveryKindOaisIsn { get; set; }

		/// <summary>
		/// Наименование карточки автоматической регистрации
		/// </summary>
		public string OaisAutoRegistrationCardName { get; set; }

		/// <summary>
		/// Код карточки автоматической регистрации
		/// </summary>
		public string OaisAutoRegistrationCardCode { get; set; }

		/// <summary>
		/// Наименование группы автоматической регистрации
		/// </summary>
		public string OaisAutoRegistrationDocGroupName { get; set; }

		/// <summary>
		/// Код группы автоматической регистрации
		/// </summary>
		public string OaisAutoRegistrationDocGroupCode { get; set; }

		/// <summary>
		/// Разрешить ручную регистрацию
		/// </summary>
		public bool OaisEnableManualRegistration { get; set; }

		/// <summary>
		/// Показывать оповещения ОАИС
		/// </summary>
		public bool ShowOaisAlerts { get; set; }

		/// <summary>
		/// Наименование второй карточки автоматической регистрации
		/// </summary>
		public string SecondOaisAutoRegistrationCardName { get; set; }

		/// <summary>
		/// Код второй карточки автоматической регистрации
		/// </summary>
		public string SecondOaisAutoRegistrationCardCode { get; set; }

		/// <summary>
		/// Наименование второй группы автоматической регистрации
		/// </summary>
		public string SecondOaisAutoRegistrationDocGroupName { get; set; }

		/// <summary>
		/// Код второй группы автоматической регистрации
		/// </summary>
		public string SecondOaisAutoRegistrationDocGroupCode { get; set; }

		/// <summary>
		/// Код специального корреспондента для выбранной ассоциации почтовых серверов
		/// </summary>
		public string SpecialSelectedApSmdoCode { get; set; }

		/// <summary>
		/// Наименование специального корреспондента для выбранной ассоциации почтовых серверов
		/// </summary>
		public string SpecialSelectedApName { get; set; }

		/// <summary>
		/// Признак отправки сообщения представителю СМДО
		/// </summary>
		public bool IsSendToAdmin { get; set; }

		/// <summary>
		/// E-mail отправителя
		/// </summary>
		public string AdminEmailFrom { get; set; }

		/// <summary>
		/// Логин почты
		/// </summary>
		public string AdminEmailLogin { get; set; }

		/// <summary>
		/// Пароль почты
		/// </summary>
		public string AdminEmailPassword { get; set; }

		/// <summary>
		/// SMTP-сервер
		/// </summary>
		public string AdminServerSmtp { get; set; }

		/// <summary>
		/// Порта SMTP-сервера
		/// </summary>
		public int AdminServerSmtpPort { get; set; }

		/// <summary>
		/// POP-сервер почты получателя
		/// </summary>
		public string AdminServerPop { get; set; }

		/// <summary>
		/// Порт POP-сервера почты получателя
		/// </summary>
		public int AdminServerPopPort { get; set; }

		/// <summary>
		/// E-mail получателя
		/// </summary>
		public string AdminEmailServerSmdoTo { get; set; }

		/// <summary>
		/// Общий секмафор для потоков
		/// </summary>
		public int Semaphore { get; set; }
	}
}
