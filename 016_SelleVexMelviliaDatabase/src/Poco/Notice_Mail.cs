using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Уведомления о входящих сообщениях, присланных на почту администратора
    /// </summary>
    [Table("NOTICE_MAIL")]
    public sealed class Notice_Mail : BaseEntity
    {
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        [Column("ERROR")]
        public string Error { get; set; }
        /// <summary>
        /// Идентификатор полученного сообщения
        /// </summary>
        [Column("MESSAGE_GUID")]
        [MaxLength(36)]
        public string Message_Guid { get; set; }
        /// <summary>
        /// Регистрационный номер ответа на запрос уведомления
        /// </summary>
        [Column("REG_NUMBER")]
        public string Reg_Number { get; set; }
        /// <summary>
        /// Дата регистрации ответа на запрос уведомления
        /// </summary>
        [Column("REG_DATE")]
        public DateTime? Reg_Date { get; set; }
        /// <summary>
        /// Дата поступления сообщения
        /// </summary>
        [Column("ВEGIN_DATE")]
        // ReSharper disable once InconsistentNaming
        public DateTime Begin_Date { get; set; }
        /// <summary>
        /// Дата удаления сообщения с почты
        /// </summary>
        [Column("END_DATE")]
        // ReSharper disable once InconsistentNaming
        public DateTime End_Date { get; set; }
    }
}
