using SelleVex.Enumerates;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
	[Table("USERS_REQUESTS")]
	public class UserRequest : BaseAuditableEntity
	{
		private string errorText;

		public string ErrorCode { get; set; } = string.Empty;

		public RequestStatus IsError { get; set; } = RequestStatus.Unknown;

		public UserRequest()
		{
			ServiceId = Guid.NewGuid();
		}

		public UserRequest(Out_Message message, string responseCode, UserRequestData userRequest, UserRequestData answer, bool isSuccess, String errorText)
		{
			ServiceId = Guid.NewGuid();

			MelviliaFileId = null;
			MelviliaDocumentId = message.Id;
			RequestTYPE = RequestKind._010_создание_заявки_на_отправку_документа;
			MESSAGE_GUID = message.Message_Guid;
			ACK_MESSAGE_GUID = null;
			PackageId = message.PackageId;
			AttachmentsId = null;
			ParentId = null;
			ConfirmId = null;
			MultiPartRequestID = null;
			Page = null;
			Size = null;
			OnlyNew = null;
			DateExec = null;
			HasNext = null;
			CountElements = null;
			CountConfirmElements = null;
			RequestDATE = message.DateSent;
			ReplyDATE = DateTime.Now;
			ErrorCode = responseCode;
			ErrorText = errorText;
			UserIdMELVILIA = SharedSettings.Current.UserId;
			Host = Environment.MachineName;
			Request = userRequest;
			Response = answer;
			CREATE_DATE = DateTime.Now;
			IsError = isSuccess ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ;
		}

		public UserRequest(Out_File file, string errorCode, string errorText, UserRequestData userRequest, UserRequestData answer, bool isSuccess, string packageId, DateTime requestDate)
		{
			ServiceId = Guid.NewGuid();

			MelviliaFileId = file.Id;
			MelviliaDocumentId = file.Message_Id;
			RequestTYPE = RequestKind._020_добавление_файла_к_документу;
			MESSAGE_GUID = null;
			ACK_MESSAGE_GUID = null;
			PackageId = packageId;
			AttachmentsId = file.AttachmentId;
			ParentId = null;
			ConfirmId = null;
			MultiPartRequestID = null;
			Page = null;
			Size = null;
			OnlyNew = null;
			DateExec = null;
			HasNext = null;
			CountElements = null;
			CountConfirmElements = null;
			RequestDATE = requestDate;
			ReplyDATE = DateTime.Now;
			ErrorCode = errorCode;
			ErrorText = errorText;
			UserIdMELVILIA = SharedSettings.Current.UserId;
			Host = Environment.MachineName;
			Request = userRequest;
			Response = answer;
			CREATE_DATE = DateTime.Now;
			IsError = isSuccess ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ;
		}

		public UserRequest(Out_Message message, Out_File file, string errorCode, string errorText, UserRequestData userRequest, UserRequestData answer, bool isSuccess, string packageId, DateTime requestDate)
		{
			ServiceId = Guid.NewGuid();

			MelviliaFileId = file.Id;
			MelviliaDocumentId = message.Id;
			RequestTYPE = RequestKind._030_добавление_ЭЦП_к_документу;
			MESSAGE_GUID = null;
			ACK_MESSAGE_GUID = null;
			PackageId = packageId;
			AttachmentsId = file.AttachmentId;
			ParentId = null;
			ConfirmId = null;
			MultiPartRequestID = null;
			Page = null;
			Size = null;
			OnlyNew = null;
			DateExec = null;
			HasNext = null;
			CountElements = null;
			CountConfirmElements = null;
			RequestDATE = requestDate;
			ReplyDATE = DateTime.Now;
			ErrorCode = errorCode;
			ErrorText = errorText;
			UserIdMELVILIA = SharedSettings.Current.UserId;
			Host = Environment.MachineName;
			Request = userRequest;
			Response = answer;
			CREATE_DATE = DateTime.Now;
			IsError = isSuccess ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ;
		}

		public UserRequest(Out_Message message, string errorCode, string errorText, UserRequestData userRequest, UserRequestData answer, bool isSuccess, string packageId, DateTime requestDate)
		{
			ServiceId = Guid.NewGuid();

			MelviliaFileId = null;
			MelviliaDocumentId = message.Id;
			RequestTYPE = RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку;
			MESSAGE_GUID = null;
			ACK_MESSAGE_GUID = null;
			PackageId = packageId;
			AttachmentsId = null;
			ParentId = null;
			ConfirmId = null;
			MultiPartRequestID = null;
			Page = null;
			Size = null;
			OnlyNew = null;
			DateExec = null;
			HasNext = null;
			CountElements = null;
			CountConfirmElements = null;
			RequestDATE = requestDate;
			ReplyDATE = DateTime.Now;
			ErrorCode = errorCode;
			ErrorText = errorText;
			UserIdMELVILIA = SharedSettings.Current.UserId;
			Host = Environment.MachineName;
			Request = userRequest;
			Response = answer;
			CREATE_DATE = DateTime.Now;
			IsError = isSuccess ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ;
		}

		/// <summary>
		/// Тип запроса
		/// </summary>
		[Required]
		public RequestKind RequestTYPE
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор документа
		/// </summary>
		public string MESSAGE_GUID
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор QuickACK
		/// </summary>
		public string ACK_MESSAGE_GUID
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор квитанции
		/// </summary>
		public string PackageId
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор вложения
		/// </summary>
		public string AttachmentsId
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор родительского документа
		/// </summary>
		public string ParentId
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор документа квитирования
		/// </summary>
		public string ConfirmId
		{
			get;
			set;
		}

		/// <summary>
		/// Номер запрашиваемой страницы результата, если страниц несколько
		/// </summary>
		public int? Page
		{
			get;
			set;
		}

		/// <summary>
		/// Размер файла
		/// </summary>
		public long? Size
		{
			get;
			set;
		}

		/// <summary>
		/// Признак того, что необходимо найти только непрочитанные документы
		/// </summary>
		public bool? OnlyNew
		{
			get;
			set;
		}

		/// <summary>
		/// Дата квитирования/расквитирования
		/// </summary>
		public DateTime? DateExec
		{
			get;
			set;
		}

		/// <summary>
		/// Признак наличия следующей страницы результата (если есть возможность разбиения результата страницами)
		/// </summary>
		public bool? HasNext
		{
			get;
			set;
		}

		/// <summary>
		/// Количество элементов в запросе на квитирование
		/// </summary>
		public int? CountElements
		{
			get;
			set;
		}

		/// <summary>
		/// Количество элементов в запросе на квитирование, по которым отправляется код гашения
		/// </summary>
		public int? CountConfirmElements
		{
			get;
			set;
		}

		/// <summary>
		/// Дата формирования запроса
		/// </summary>
		[Required]
		public DateTime RequestDATE
		{
			get;
			set;
		}

		/// <summary>
		/// Дата и время получения ответа
		/// </summary>
		public DateTime ReplyDATE
		{
			get;
			set;
		}

		/// <summary>
		/// Ошибки (текст)
		/// </summary>
		public string ErrorText
		{
			get => errorText;
			set => errorText = string.IsNullOrEmpty(value) ? null : value;
		}

		/// <summary>
		/// Идентификатор субъекта ИПО
		/// </summary>
		[Required]
		public int UserIdMELVILIA
		{
			get;
			set;
		}

		/// <summary>
		/// Хост с которого выполняли запрос
		/// </summary>
		public string Host
		{
			get;
			set;
		}

		/// <summary>
		/// Если обрабатываем результат Многостраничного ответа заполняем это поле ссылкой на первый запрос
		/// </summary>
		public virtual UserRequest MultiPartRequestID
		{
			get;
			set;
		}

		/// <summary>
		/// Получаем ID_Out_file, если был рапрос на скачку файла
		/// </summary>
		[Column("OutFile_Id")]
		public int? MelviliaFileId
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор исходящего сообщения
		/// </summary>
		[Column("OutMessage_Id")]
		public int? MelviliaDocumentId
		{
			get;
			set;
		}
	
		/// <summary>
		/// Запрос
		/// </summary>
		public virtual UserRequestData Request
		{
			get;
			set;
		}	

		/// <summary>
		/// Ответ
		/// </summary>
		public virtual UserRequestData Response
		{
			get;
			set;
		}

		public virtual List<UserRequestElement> Elements
		{
			get;
			set;
		}

		public Guid ServiceId
		{
			get;
			set;
		}

		public string SenderId
		{
			get;
			set;
		}
	}
}
