using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Описывает сущность для таблица "IN_FILE"
	/// </summary>
	[Table("IN_FILE")]
	public class In_File : BaseFile
	{
		/// <summary>
		/// Номер папки на диске для сохранения файла
		/// </summary>
		[Column("FOLDER_NUM")]
		[Required]
		public byte Folder_Num { get; set; }

		/// <summary>
		/// Номер транспорта
		/// </summary>
		[Column("DOCTRANSFER_NUM")]
		[Required]
		[Obsolete("remove")]
		public short Doctransfer_Num { get; set; }

		/// <summary>
		/// Физическое имя файла в ячейке
		/// </summary>
		[Column("REAL_NAME")]
		[Required]
		public string RealName { get; set; }

		/// <summary>
		/// Владелец ЭП
		/// </summary>
		[Column("EDS_CERTINFO")]
		public string CertOwner { get; set; }

		/// <summary>
		/// Бинарные данные вложения
		/// </summary>
		public In_File_Data FileData { get; set; }

		/// <summary>
		/// Id бинарных данных вложения PDF/A
		/// </summary>
		public int? FileDataPdfAId { get; set; }

		/// <summary>
		/// Бинарные данные вложения PDF/A
		/// </summary>
		public In_File_Data FileDataPdfA { get; set; }

		/// <summary>
		/// Входящее сообщение
		/// </summary>
		[Required]
		public virtual In_Message InMessage { get; set; }

		/// <summary>
		/// Признак служебного файла
		/// </summary>
		[Required]
		public bool ServiceTag { get; set; }

		/// <summary>
		/// Локальный путь к файлу на диске на момент отправки вложения
		/// </summary>
		[NotMapped]
		public string LocalPath { get; set; }

		/// <summary>
		/// Путь к pdfA файлу на диске
		/// </summary>
		[NotMapped]
		public string LocalPdfPath { get; set; }

        /// <summary>
        /// Идентификатор сервиса для перерегистрации файла из ДЕЛО
        /// </summary>
        public Guid ServiceId { get; set; }

		/// <summary>
		/// Номер файла в сервисе
		/// </summary>
		[Column("ATTACH_NAME")]
		public string AttachName { get; set; }

		/// <summary>
		/// Колличество блоков
		/// </summary>
		public int BlocksCount { get; set; }

		/// <summary>
		/// Колличество блоков PDF/A
		/// </summary>
		public int BlocksCountPdfA { get; set; }

		/// <summary>
		/// Результат конвертации вложения
		/// </summary>
		public ConversionResult Conversion { get; set; }

		/// <summary>
		/// Наименование вложения в формате PDF/A
		/// </summary>
		public string NamePdfA { get; set; }

		/// <summary>
		/// Описание ошибки при конвертации PDF/A
		/// </summary>
		public string ErrorPdfA { get; set; }
	}
}
