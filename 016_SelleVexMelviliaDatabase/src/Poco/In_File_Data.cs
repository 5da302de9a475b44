using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Файлы входящих СЭД
    /// (блоки данных для файлов - собственно данные)
    /// </summary>
    [Table("IN_FILE_DATA")]
    public class In_File_Data : BaseAuditableEntity
    {
        /// <summary>
        /// Данные блока сообщения
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// Номер блока
        /// </summary>
        public int BlockNum { get; set; }
        /// <summary>
        /// Идентификатор первого блока
        /// </summary>
        public int? FirstBlockId { get; set; }
        /// <summary>
        /// ВременныйПуть
        /// </summary>
        [NotMapped]
        public string LocalPath { get; set; }
    }
}
