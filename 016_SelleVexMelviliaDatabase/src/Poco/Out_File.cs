using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Файлы для исходящих документов
    /// </summary>
    [Table("OUT_FILE")]
    public class Out_File : BaseFile
    {
        public Out_File()
        {
            Edses = new List<Out_Eds>();
        }
        /// <summary>
        /// Идентификатор сообщения
        /// </summary>
        [Column("MESSAGE_ID")]
        [Required] // ReSharper disable once InconsistentNaming
        public int Message_Id { get; set; }
        /// <summary>
        /// ISN_REF_FILE
        /// </summary>
        [Column("ISN_REF_FILE")]
        // ReSharper disable once InconsistentNaming
        public int Isn_Ref_File { get; set; }
        /// <summary>
        /// Наименование файла
        /// </summary>
        [Column("NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Оригинальное имя файла в пакете
        /// </summary>
        [Column("ATTACH_NAME")]
        public string AttachName { get; set; }
        /// <summary>
        /// Хэш
        /// </summary>
        [Column("HASH")]
        public string Hash { get; set; }
        /// <summary>
        /// статус отправки файла (статус отправки подписи не учитывается!) (->файл+подпись=файл)
        /// </summary>
        public SentStatusKind SentStatus { get; set; }

        /// <summary>
        /// Электронные подписи к исходящему файлу
        /// </summary>
        public ICollection<Out_Eds> Edses { get; set; }
    }
}
