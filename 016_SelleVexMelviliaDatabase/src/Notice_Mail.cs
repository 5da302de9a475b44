using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Класс события создания письма
	/// </summary>
	[Table("NOTICE_MAIL")]
	public sealed class Notice_Mail : BaseEntity
	{
		/// <summary>
		/// Ошибка
		/// </summary>
		[Column("ERROR")]
		public string Error { get; set; }

		/// <summary>
		/// Идентификатор отправленного сообщения (GUID)
		/// </summary>
		[Column("MESSAGE_GUID")]
		[MaxLength(36)]
		public string Message_Guid { get; set; }

		/// <summary>
		/// Номер обращения в =Дело=
		/// </summary>
		[Column("REG_NUMBER")]
		public string Reg_Number { get; set; }

		/// <summary>
		/// Дата регистраии документа
		/// </summary>
		[Column("REG_DATE")]
		public DateTime? Reg_Date { get; set; }

		/// <summary>
		/// Дата начала отправки
		/// </summary>
		[Column("ВEGIN_DATE")]
		public DateTime Begin_Date { get; set; }

		/// <summary>
		/// Дата окончания отправки
		/// </summary>
		[Column("END_DATE")]
		public DateTime End_Date { get; set; }
	}
}
