using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Описывает сущность данных таблицы "OUT_FILE"
    /// </summary>
    [Table("OUT_FILE")]
    public class Out_File : BaseFile
    {
        public Out_File()
            : base()
        {
            Edses = new System.Collections.Generic.List<Out_Eds>();
        }

        #region Collections

        /// <summary>
        /// Исходящее сообщение <see cref="Out_Message"/>
        /// </summary>
        [Column("MESSAGE_ID")]
        [Required]
        public int Message_Id { get; set; }

        /// <summary>
        /// Таблица-значение =ИдРК= файла
        /// </summary>
        [Column("ISN_REF_FILE")]
        public int Isn_Ref_File { get; set; }

        /// <summary>
        /// Наименование вложенного файла
        /// </summary>
        [Column("NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Наименование файла в сервисе
        /// </summary>
        [Column("ATTACH_NAME")]
        public string AttachName { get; set; }

        /// <summary>
        /// Хэш файла
        /// </summary>
        [Column("HASH")]
        public string Hash { get; set; }

        /// <summary>
        /// Статус отправки файла
        /// </summary>
        public SentStatusKind SentStatus { get; set; }

        /// <summary>
        /// ЭП <see cref="Out_Eds"/>
        /// </summary>
        public System.Collections.Generic.ICollection<Out_Eds> Edses { get; set; }

        #endregion
    }
}
