using SelleVex.Enumerates;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
	[Table("USERS_REQUESTS_ELEMENTS")]
	public class UserRequestElement : BaseAuditableEntity
	{
		[Required]
		public virtual UserRequest UserRequest
		{
			get;
			set;
		}

		[Required]
		public int NumberInReply
		{
			get;
			set;
		}

		[Required]
		public PackageTypeKind ElementType
		{
			get;
			set;
		}

		//Идентификатор документа
		public string PackageId
		{
			get;
			set;
		}

		//Идентификатор документа квитирования
		public string ConfirmId
		{
			get;
			set;
		}

		//Уникальный идентификатор отправителя в формате ОИД
		public string SENDER_ID
		{
			get;
			set;
		}

		//Наименование отправителя
		public string SENDER_NAME
		{
			get;
			set;
		}

		//Идентификатор абонента ИПО, с которого отправили данное сообщение
		public string SENDER_ID_ABONENT
		{
			get;
			set;
		}

		//Идентификатор родительского Документа
		public string ParentId
		{
			get;
			set;
		}

		//Дата отправки
		public DateTime DateSent
		{
			get;
			set;
		}

		//Идентификатор документа
		[Column("MESSAGE_GUID")]
		public string MessageGuid
		{
			get;
			set;
		}

		//Идентификатор QuickACK
		[Column("ACK_MESSAGE_GUID")]
		public string AckMessageGuid
		{
			get;
			set;
		}

		[Column("REG_NUMBER")]
		public string RegNumber
		{
			get;
			set;
		}

		[Column("REGDATE")]
		public DateTime?RegDate
		{
			get;
			set;
		}

		//Номер входящего
		[Column("Inc_Number")]
		public string IncNumber
		{
			get;
			set;
		}

		//Дата регистрации входящего
		[Column("IncDATE")]
		public DateTime? IncDate
		{
			get;
			set;
		}

		[Required]
		public bool ConfirmElement
		{
			get;
			set;
		}

		public int ConfirmRequestId
		{
			get;
			set;
		}
	}
}
