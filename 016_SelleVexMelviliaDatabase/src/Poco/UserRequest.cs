namespace SelleVex.MelviliaDatabase.Poco
{
    using SelleVex.Enumerates;
    using SelleVex.MelviliaDatabase.Poco.Bases;
    using SelleVex.Parameters;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Таблица с запросами (метаданные)
    /// Разграничили данные о запросах на метаданные (время исполнения запроса,
    /// последний статус запроса, тип запроса и тд.; а также все данные,
    /// которые отправляли или получали) и данные (запрос, дубликат запроса и
    /// ответ).
    /// </summary>
    [Table("USERS_REQUESTS")]
    public class UserRequest : BaseAuditableEntity
	{
		public UserRequest()
		{
			ServiceId = Guid.NewGuid();
		}

		public UserRequest(Out_Message message, string responseCode, UserRequestData userRequest, UserRequestData answer,
			bool isSuccess, string errorText)
		{
			ServiceId = Guid.NewGuid();
			MelviliaFileId = null;
			MelviliaDocumentId = message.Id;
			RequestTYPE = RequestKind.MessageExport;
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
			IsError = isSuccess ? RequestStatus.NotError : RequestStatus.Error;
		}

		public UserRequest(Out_File file, string errorCode, string errorText, UserRequestData userRequest, UserRequestData answer, bool isSuccess, 
			string packageId, DateTime requestDate)
		{
			ServiceId = Guid.NewGuid();
			MelviliaFileId = file.Id;
			MelviliaDocumentId = file.Message_Id;
			RequestTYPE = RequestKind.FileExportQuote;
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
			IsError = isSuccess ? RequestStatus.NotError : RequestStatus.Error;
		}

		public UserRequest(Out_Message message, Out_File file, string errorCode, string errorText, UserRequestData userRequest, UserRequestData answer, bool isSuccess,
			string packageId, DateTime requestDate)
		{
			ServiceId = Guid.NewGuid();
			MelviliaFileId = file.Id;
			MelviliaDocumentId = message.Id;
			RequestTYPE = RequestKind.FileExport;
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
			IsError = isSuccess ? RequestStatus.NotError : RequestStatus.Error;
		}

		public UserRequest(Out_Message message, string errorCode, string errorText, UserRequestData userRequest, UserRequestData answer,
			bool isSuccess, string packageId, DateTime requestDate)
		{
			ServiceId = Guid.NewGuid();
			MelviliaFileId = null;
			MelviliaDocumentId = message.Id;
			RequestTYPE = RequestKind.MessageExportQuote;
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
			IsError = isSuccess ? RequestStatus.NotError : RequestStatus.Error;
		}

		/// <summary>
		/// Тип запроса
		/// </summary>
		[Required]
		public RequestKind RequestTYPE { get; set; }
		// ReSharper disable once InconsistentNaming
		/// <summary>
		/// Вернувшийся Message_Guid
		/// </summary>
		public string MESSAGE_GUID { get; set; }

		// ReSharper disable once InconsistentNaming
		/// <summary>
		/// Вернувшийся Ack_Message_Guid
		/// </summary>
		public string ACK_MESSAGE_GUID { get; set; }

		/// <summary>
		/// Идентификатор пакета (выгрузка/загрузка/квитирование).
		/// </summary>
		public string PackageId { get; set; }

		/// <summary>
		/// ID квитанции (для загрузки и квитирования) 
		/// </summary>
		public string AttachmentsId { get; set; }

		/// <summary>
		/// EventIdentify. Используется в функции получения списка сообщений,
		/// Используется в функции квитирования
		/// </summary>
		public string ParentId { get; set; }

		/// <summary>
		/// MESSAGE_ID Используется в функции получения списка сообщений.
		/// Уникальный идентификатор сообщения в СМДО.
		/// </summary>
		public string ConfirmId { get; set; }

		/// <summary>
		/// Используется в функциях квитирования.
		/// </summary>
		public int? Page { get; set; }

		/// <summary>
		/// Используется в функциях квитирования и получения списка сообщений.
		/// </summary>
		public long? Size { get; set; }

		/// <summary>
		/// Используется в функции получения списка сообщений.
		/// </summary>
		public bool? OnlyNew { get; set; }

		/// <summary>
		/// Используется в функции получения списка сообщений.
		/// </summary>
		public DateTime? DateExec { get; set; }

		/// <summary>
		/// Есть или нет ещё сообщения.
		/// </summary>
		public bool? HasNext { get; set; }

		/// <summary>
		/// Количество сообщений.
		/// </summary>
		public int? CountElements { get; set; }

		/// <summary>
		/// Количество квитирующихся сообщений.
		/// </summary>
		public int? CountConfirmElements { get; set; }

		/// <summary>
		/// Дата и время отправки запроса
		/// </summary>
		[Required]
		public DateTime RequestDATE { get; set; }

		/// <summary>
		/// Дата и время возврата запроса
		/// </summary>
		public DateTime ReplyDATE { get; set; }

		/// <summary>
		/// Код ошибки
		/// </summary>
		public string ErrorCode { get; set; } = string.Empty;

		private string errorText;
		public string ErrorText
		{
			get { return errorText; }
			set { errorText = String.IsNullOrEmpty(value) ? null : value; }
		}

		/// <summary>
		/// Статус выполнения запроса
		/// </summary>
		public RequestStatus IsError { get; set; } = RequestStatus.Undefined;

		/// <summary>
		/// Идентификатор пользователя выполнявшего запрос
		/// </summary>
		[Required]
		public int UserIdMELVILIA { get; set; }

		/// <summary>
		/// Хост, на котором выполнялся запрос
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// Если есть, id мультичастного ответа
		/// </summary>
		public virtual UserRequest MultiPartRequestID { get; set; }

		/// <summary>
		/// id выгружаемого файла.
		/// </summary>
		[Column("OutFile_Id")]
		public int? MelviliaFileId { get; set; }

		/// <summary>
		/// id выгружаемого документа.
		/// </summary>
		[Column("OutMessage_Id")]
		public int? MelviliaDocumentId { get; set; }

		/// <summary>
		/// Отдельный класс под запросы от ИПО.
		/// </summary>
		public virtual UserRequestData Request { get; set; }

		/// <summary>
		/// Отдельный класс под ответы от СМДО.
		/// </summary>
		public virtual UserRequestData Response { get; set; }

		/// <summary>
		/// Ссылка на Users_Requests_Elements, на случай
		/// если ответом был длинный список сообщений и файлов.
		/// </summary>
		public virtual List<UserRequestElement> Elements { get; set; }

		public Guid ServiceId { get; set; }

		public string SenderId { get; set; }
	}

	[Table("USERS_REQUESTS_DATA")]
	public class UserRequestData : BaseAuditableEntity
	{
		public UserRequestData() { }

		public UserRequestData(RequestDataTypeKind requestDataType, bool multiPartReply, string data, string url)
		{
			RequestDataType = requestDataType;
			MultiPartReply = multiPartReply;
			Data = data;
			Url = url;
		}

		[Required]
		public RequestDataTypeKind RequestDataType { get; set; }

		public bool MultiPartReply { get; set; }

		public string Data { get; set; }

		public string Url { get; set; }
	}

	/// <summary>
	/// Список элементов ответа (сообщения или файлы)
	/// </summary>
	[Table("USERS_REQUESTS_ELEMENTS")]
	public class UserRequestElement : BaseAuditableEntity
	{
		public UserRequestElement() { }

		//Ссылка на запрос
		[Required]
		public virtual UserRequest UserRequest { get; set; }

		/// <summary>
		/// Порядковый номер в ответе, от 0
		/// </summary>
		[Required]
		public int NumberInReply { get; set; }

		/// <summary>
		/// Объект это сообщение или квитанция
		/// </summary>
		[Required]
		public PackageTypeKind ElementType { get; set; }

		/// <summary>
		/// Id пакета!!!
		/// </summary>
		public string PackageId { get; set; }

		/// <summary>
		/// Id квитанции если объект это квитанция
		/// </summary>
		public string ConfirmId { get; set; }

		/// <summary>
		/// Идентификатор населенного пункта, где расположен орган власти
		/// </summary>
		// ReSharper disable once InconsistentNaming
		public string SENDER_ID { get; set; }

		/// <summary>
		/// Наименование населенного пункта, где расположен орган власти
		/// </summary>
		// ReSharper disable once InconsistentNaming
		public string SENDER_NAME { get; set; }

		/// <summary>
		/// Идентификатор органа власти
		/// </summary>
		// ReSharper disable once InconsistentNaming
		public string SENDER_ID_ABONENT { get; set; }

		/// <summary>
		/// Идентификатор запроса, который вызвал данное сообщение
		/// </summary>
		public string ParentId { get; set; }

		/// <summary>
		/// Дата отправки сообщения
		/// </summary>
		public DateTime DateSent { get; set; }

		/// <summary>
		/// Идентификатор сообщения
		/// </summary>
		[Column("MESSAGE_GUID")]
		public string MessageGuid { get; set; }

		/// <summary>
		/// Если это сообщение, то null, если квитанция, то идентификатор Message_Guid
		/// сообщения, которое квитируется.
		/// </summary>
		[Column("ACK_MESSAGE_GUID")]
		public string AckMessageGuid { get; set; }

		/// <summary>
		/// Регистрационный номер в учреждении
		/// </summary>
		[Column("REG_NUMBER")]
		public string RegNumber { get; set; }

		/// <summary>
		/// Дата регистрации сообщения в учреждении
		/// </summary>
		[Column("REGDATE")]
		public DateTime? RegDate { get; set; }

		/// <summary>
		/// Регистрационный входящий номер в учреждении.
		/// </summary>
		[Column("Inc_Number")]
		public string IncNumber { get; set; }

		/// <summary>
		/// Дата регистрации сообщения в учреждении.
		/// </summary>
		[Column("IncDATE")]
		public DateTime? IncDate { get; set; }

		/// <summary>
		/// Является ли элемент квитанцией квитирования из запроса на квитирование.
		/// </summary>
		[Required]
		public bool ConfirmElement { get; set; }

		/// <summary>
		/// Id запроса на квитирование, если данный элемент ответа является квитанцией
		/// из запроса на квитированиею
		/// </summary>
		public int ConfirmRequestId { get; set; }
	}
}
