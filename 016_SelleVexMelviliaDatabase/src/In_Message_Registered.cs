using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Родительское входящее сообщение
    /// </summary>
    public class In_Message_Registered : Base_In_Message
    {
        /// <summary>
        /// id входящего сообщения
        /// </summary>
        [Column("MESSAGE_ID")]
        [Required]
        public int Message_Id { get; set; }

        /// <summary>
        /// Номер запроса
        /// </summary>
        [Column("ORDERNUM")]
        [Required]
        public byte Ordernum { get; set; }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        [Column("MESSAGE_TYPE")]
        [Required]
        public string Message_Type { get; set; }

        /// <summary>
        /// Таблица-значение =Ид РК= входящего сообщения
        /// </summary>
        [Column("SED_ISN")]
        [Required]
        public int Sed_Isn { get; set; }

        /// <summary>
        /// Номер документа отправителя
        /// </summary>
        [Column("SED_REGNUM")]
        [Required]
        public string Sed_Regnum { get; set; }

        /// <summary>
        /// Дата документа отправителя
        /// </summary>
        [Column("SED_DOCDATE")]
        [Required]
        public DateTime Sed_Docdate { get; set; }

        /// <summary>
        /// Заголовок документа
        /// </summary>
        [Column("CONTENTS")]
        public string Contents { get; set; }
    }
}
