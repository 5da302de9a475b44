using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Исходящие документы
    /// </summary>
    [Table("OUT_MESSAGE")]
    public class Out_Message : BaseAuditableEntity
    {
        /// <summary>
        /// MESSAGE_GUID
        /// </summary>
        [Column("MESSAGE_GUID")] // ReSharper disable once InconsistentNaming
        public string Message_Guid { get; set; }
        /// <summary>
        /// Идентификатор пакета
        /// </summary>
        [Column("PACKAGE_ID")]
        public string PackageId { get; set; }
        /// <summary>
        /// MESSAGE_TYPE
        /// </summary>
        [Column("MESSAGE_TYPE")]
        // ReSharper disable once InconsistentNaming
        public MessageType Message_Type { get; set; }
        /// <summary>
        /// DATE_SENT
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public DateTime DateSent { get; set; }
        /// <summary>
        /// SEND_DATE
        /// </summary>
        [Column("SEND_DATE")]
        // ReSharper disable once InconsistentNaming
        public DateTime? Send_Date { get; set; }
        /// <summary>
        /// RC_ISN
        /// </summary>
        [Column("RC_ISN")]
        // ReSharper disable once InconsistentNaming
        public int Rc_Isn { get; set; }
        /// <summary>
        /// RC_KIND
        /// </summary>
        [Column("RC_KIND")]
        // ReSharper disable once InconsistentNaming
        public short Rc_Kind { get; set; }
        /// <summary>
        /// Регистрационный номер
        /// </summary>
        [Column("REGNUM")]
        public string Regnum { get; set; }
        /// <summary>
        /// DOCDATE
        /// </summary>
        [Column("DOCDATE")]
        // ReSharper disable once InconsistentNaming
        public DateTime Docdate { get; set; }
        /// <summary>
        /// Краткое содержание.Для сообщений типов «НПА» и «ОРД» – наименование документа	!
        /// </summary>
        [Column("CONTENTS")]
        public string Contents { get; set; }
        /// <summary>
        /// CARD_REG_ISN
        /// </summary>
        [Column("CARD_REG_ISN")] // ReSharper disable once InconsistentNaming
        public int Card_Reg_Isn { get; set; }
        /// <summary>
        /// Идентификатор пользователя в сэд
        /// </summary>
        [Column("USER_ISN_SED")]
        public int UserIsnSED { get; set; }
        /// <summary>
        /// Идентификатор пользователя на сервере ИПО
        /// </summary>
        [Column("USER_ID_MELVILIA")]
        public int UserIdMELVILIA { get; set; }
        /// <summary>
        /// Признак скрытия сообщения
        /// </summary>
        [Column("HIDDEN")]
        [Required]
        public bool Hidden { get; set; }
        /// <summary>
        /// Состояние документа
        /// </summary>
        [Required]
        public OutMessageStatus Status { get; set; }
        /// <summary>
        /// Дата обновления состояния документа
        /// </summary>
        [Required]
        public DateTime StatusDate { get; set; }
        /// <summary>
        /// Выполненные этапы отправки сообщения в Смдо
        /// </summary>
        [Required]
        public int SentProgressValue { get; set; }
        /// <summary>
        /// Общее количество этапов отправки сообщения в Смдо
        /// </summary>
        [Required]
        public int SentProgressTotal { get; set; }
        /// <summary>
        /// Код ошибки при передаче сообщения в Смдо
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorText { get; set; }
        /// <summary>
        /// Отметка о том, что документ перемещен в корзину
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Признак исходящего сообщения ОАИС
        /// </summary>
        public bool IsOais { get; set; }

        /// <summary>
        /// Задать значение статуса
        /// </summary>
        /// <param name="status">Статус документа</param>
        public void SetStatus(OutMessageStatus status)
        {
            Status = status;
            StatusDate = DateTime.Now;
        }
    }
}
