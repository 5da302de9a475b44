using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Входящие документы
    /// </summary> 
    [Table("IN_MESSAGE")]
    public class In_Message : Base_In_Message
    {
        /// <summary>
        /// GUID
        /// </summary>
        [Column("MESSAGE_GUID")]
        [MaxLength(36)]
        public string MessageGuid { get; set; }
        /// <summary>
        /// Идентификатор пакета
        /// </summary>
        public string PackageId { get; set; }
        /// <summary>
        /// Дата отправки
        /// </summary>
        public DateTime DateSend { get; set; }
        /// <summary>
        /// Дата получения игнформации о документе от сервиса обмена
        /// </summary>
        [Column("RECEIVE_DATE")]
        [Required]
        public DateTime ReceiveDate { get; set; }
        /// <summary>
        /// Идентификатор организации, от которой поступило сообщение
        /// </summary>
        public string SENDER_ID { get; set; }
        /// <summary>
        /// Наименование организации, от которой поступило сообщение
        /// </summary>
        public string SENDER_NAME { get; set; }
        /// <summary>
        /// Идентификатор абонента
        /// </summary>
        public string SENDER_ID_ABONENT { get; set; }
        /// <summary>
        /// Регистрационный номер: строка не более 16 символов
        /// </summary>
        [Column("REG_NUMBER")]
        public string Reg_Number { get; set; }
        /// <summary>
        /// REGDATE
        /// </summary>
        [Column("REGDATE")]
        public DateTime? Regdate { get; set; }
        /// <summary>
        /// Краткое содержание: строка не более 2000 символов.
        /// </summary>
        [Column("CONTENTS")]
        public string Contents { get; set; }
        /// <summary>
        /// Автор
        /// </summary>
        [Column("AUTHOR")]
        public string Author { get; set; }
        /// <summary>
        /// Гриф секретности
        /// </summary>
        [Column("CONFIDENT")]
        public string Confident { get; set; }
        /// <summary>
        /// Тип сообщения: строка фиксированной длины = 3.
        /// </summary>
        [Column("MESSAGE_TYPE")]
        [Required]
        public string Message_Type { get; set; }
        /// <summary>
        /// Состояние
        /// </summary>
        [Column("STATUS")]
        [Required]
        public IncomingDocumentStatus Status { get; set; }
        /// <summary>
        /// Причина отказа
        /// </summary>
        [Column("REFUSAL_REASON")]
        public string Refusal_Reason { get; set; }
        /// <summary>
        /// Дата поступления сообщения об отказе 
        /// </summary>
        [Column("REFUSAL_DATE")]
        public DateTime? Refusal_Date { get; set; }
        /// <summary>
        /// Признак повторного получения
        /// </summary>
        [Column("REPEAT")]
        [Required] // ReSharper disable once InconsistentNaming
        public RepeatTypeKind RepeatType { get; set; }
        /// <summary>
        /// Признак скрытия сообщения
        /// </summary>
        [Column("HIDDEN")]
        [Required]
        public HiddenLevelKind Hidden { get; set; }
        /// <summary>
        /// Идентификатор пользователя ПОС
        /// </summary>
        [Required]
        public int UserIdStream { get; set; }
        /// <summary>
        /// Идентификатор пользователя ИПО
        /// </summary>
        public int UserIdMELVILIA { get; set; }
        /// <summary>
        /// Файлы входящего документа обмена
        /// </summary>
        public virtual List<In_File> Files { get; set; }
        /// <summary>
        /// Признак входящего сообщения ОАИС
        /// </summary>
        public bool IsOais { get; set; }

        /// <summary>
        /// Дата получения (для избежания дубликатов из-за особенностей СУБД)
        /// </summary>
        [Required]
        [Obsolete("Удалить в будущем")]
        public DateTime? DateIn { get; set; } = DateTime.Now;
    }

}
