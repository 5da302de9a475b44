using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Файлы входящих СЭД
    /// </summary>
    [Table("IN_FILE")]
    public class In_File : BaseFile
    {
        /// <summary>
        /// Номер папки в архиве Djeki
        /// </summary>
        [Column("FOLDER_NUM")]
        [Required] // ReSharper disable once InconsistentNaming
        public byte Folder_Num { get; set; }
        /// <summary>
        /// Номер ячейки для всего потока в архиве Djeki
        /// </summary>
        [Column("DOCTRANSFER_NUM")]
        [Required] // ReSharper disable once InconsistentNaming
        [Obsolete("remove")]
        public short Doctransfer_Num { get; set; }
        /// <summary>
        /// Реальное имя файла с расширением
        /// </summary>
        [Column("REAL_NAME")]
        [Required] // ReSharper disable once InconsistentNaming
        public string RealName { get; set; }
        /// <summary>
        /// Информация о сертификате (владелец ЭП)
        /// </summary>
        [Column("EDS_CERTINFO")] // ReSharper disable once InconsistentNaming
        public string CertOwner { get; set; }
        /// <summary>
        /// Данные файла (блоки данных на сервере)
        /// </summary>
        public In_File_Data FileData { get; set; }
        /// <summary>
        /// Входящий документ обмена
        /// </summary>
        [Required]
        public virtual In_Message InMessage { get; set; }
        /// <summary>
        /// Признак специальных файлов (служебные пакеты Росфинмониторинга, например)
        /// </summary>
        [Required]
        public bool ServiceTag { get; set; }
        /// <summary>
        /// Оригинальное имя файла из пакета
        /// </summary>
        [Column("ATTACH_NAME")]
        public string AttachName { get; set; }
        /// <summary>
        /// Идентификатор поставщика услуг
        /// </summary>
        public Guid ServiceId { get; set; }
        /// <summary>
        /// Количество блоков файла
        /// </summary>
        public int BlocksCount { get; set; }
    }
}
