using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Зарегистрированные входящие документы
    /// </summary>
    public class In_Message_Registered : Base_In_Message
    {
        /// <summary>
        /// MESSAGE_ID
        /// </summary>
        [Column("MESSAGE_ID")]
        [Required]
        public int Message_Id { get; set; }
        /// <summary>
        /// Порядковый номер отправителя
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
        /// SED_ISN
        /// </summary>
        [Column("SED_ISN")]
        [Required]
        public int Sed_Isn { get; set; }
        /// <summary>
        /// Регистрационный номер
        /// </summary>
        [Column("SED_REGNUM")]
        [Required]
        public string Sed_Regnum { get; set; }
        /// <summary>
        /// SED_DOCDATE
        /// </summary>
        [Column("SED_DOCDATE")]
        [Required]
        public DateTime Sed_Docdate { get; set; }
        /// <summary>
        /// Краткое содержание
        /// </summary>
        [Column("CONTENTS")]
        public string Contents { get; set; }
    }
}
