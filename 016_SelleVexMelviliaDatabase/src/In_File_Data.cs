using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Сущность для таблица, которая содержит бинарные данные
	/// </summary>
	[Table("IN_FILE_DATA")]
	public class In_File_Data : BaseAuditableEntity
	{
		/// <summary>
		/// Бинарные данные
		/// </summary>
		public byte[] Data { get; set; }

		/// <summary>
		/// Порядковый номер данных
		/// </summary>
		public int BlockNum { get; set; }

		/// <summary>
		/// Id первого блока для файла
		/// </summary>
		public int? FirstBlockId { get; set; }
	}
}
