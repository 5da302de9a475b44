using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Класс входящих сообщений
	/// </summary>
	[Table("IN_MESSAGE")]
	public class In_Message : Base_In_Message
	{
        /// <summary>
        /// Идентификатор отправленного сообщения (GUID)
        /// </summary>
        [Column("MESSAGE_GUID")]
        [MaxLength(36)]
        public string MessageGuid { get; set; }

        /// <summary>
        /// Номер пакета
        /// </summary>
        public string PackageId { get; set; }

		/// <summary>
		/// Дата отправки сообщения
		/// </summary>
		public DateTime DateSend { get; set; }

		/// <summary>
		/// Дата получения сообщения
		/// </summary>
		[Column("RECEIVE_DATE")]
		[Required]
		public DateTime ReceiveDate { get; set; }

		/// <summary>
		/// Идентификатор отправителя
		/// </summary>
		public string SENDER_ID { get; set; }

        /// <summary>
        /// Наименование отправителя
        /// </summary>
        public string SENDER_NAME { get; set; }

		/// <summary>
		/// Идентификатор абонента
		/// </summary>
		public string SENDER_ID_ABONENT { get; set; }

		/// <summary>
		/// Номер обращения в =Дело=
		/// </summary>
		[Column("REG_NUMBER")]
		public string Reg_Number { get; set; }

		/// <summary>
		/// Дата регистрации документа
		/// </summary>
		[Column("REGDATE")]
		public DateTime? Regdate { get; set; }

		/// <summary>
		/// Заголовок документа
		/// </summary>
		[Column("CONTENTS")]
		public string Contents { get; set; }

		/// <summary>
		/// Автор
		/// </summary>
		[Column("AUTHOR")]
		public string Author { get; set; }

		/// <summary>
		/// Конфиденциальность
		/// </summary>
		[Column("CONFIDENT")]
		public string Confident { get; set; }

		/// <summary>
		/// Тип сообщения
		/// </summary>
		[Column("MESSAGE_TYPE")]
		[Required]
		public string Message_Type { get; set; }

		/// <summary>
		/// Статус сообщения
		/// </summary>
		[Column("STATUS")]
		[Required]
		public IncomingDocumentStatus Status { get; set; }

		/// <summary>
		/// Причина отказа зарегистрировать в СЭД
		/// </summary>
		[Column("REFUSAL_REASON")]
		public string Refusal_Reason { get; set; }

		/// <summary>
		/// Дата отказа зарегистрировать в СЭД
		/// </summary>
		[Column("REFUSAL_DATE")]
		public DateTime? Refusal_Date { get; set; }

		/// <summary>
		/// Повторность сообщения
		/// </summary>
		[Column("REPEAT")]
		[Required]
		public RepeatTypeKind RepeatType { get; set; }

		/// <summary>
		/// Признак скрытия
		/// </summary>
		[Column("HIDDEN")]
		[Required]
		public HiddenLevelKind Hidden { get; set; }

		/// <summary>
		/// id обслуживаемого пользователя
		/// </summary>
		[Required]
		public int UserIdStream { get; set; }

		/// <summary>
		/// id сотрудника ИПО
		/// </summary>
		public int UserIdMELVILIA { get; set; }

		/// <summary>
		/// Коллекция вложений <see cref="In_File"/>
		/// </summary>
		public virtual List<In_File> Files { get; set; }

		/// <summary>
		/// Дата получения
		/// </summary>
		[Required]
		[Obsolete("Удалить в будущем")]
		public DateTime? DateIn { get; set; } = DateTime.Now;

		/// <summary>
		/// Признак сообщения, отправленный с ОАИС
		/// </summary>
		public bool IsOais { get; set; }
	}
}
