using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Описывает сущность данных таблицы "OUT_MESSAGE"
    /// </summary>
    [Table("OUT_MESSAGE")]
    public class Out_Message : BaseAuditableEntity
    {
        /// <summary>
        /// Идентификатор отправленного сообщения (GUID)
        /// </summary>
        [Column("MESSAGE_GUID")]
        public string Message_Guid { get; set; }

        /// <summary>
        /// Номер пакета
        /// </summary>
        [Column("PACKAGE_ID")]
        public string PackageId { get; set; }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        [Column("MESSAGE_TYPE")]
        public MessageType Message_Type { get; set; }

        /// <summary>
        /// Дата отправки
        /// </summary>
        public DateTime DateSent { get; set; }

        /// <summary>
        /// Дата расссылки сообщения
        /// </summary>
        [Column("SEND_DATE")]
        public DateTime? Send_Date { get; set; }

        /// <summary>
        /// Таблица-значение =ИдРК= сообщения
        /// </summary>
        [Column("RC_ISN")]
        public int Rc_Isn { get; set; }

        /// <summary>
        /// Делопроизводственный тип сообщения
        /// </summary>
        [Column("RC_KIND")]
        public short Rc_Kind { get; set; }

        /// <summary>
        /// Номер документа
        /// </summary>
        [Column("REGNUM")]
        public string Regnum { get; set; }

        /// <summary>
        /// Дата документа
        /// </summary>
        [Column("DOCDATE")]
        public DateTime Docdate { get; set; }

        /// <summary>
        /// Заголовок документа
        /// </summary>
        [Column("CONTENTS")]
        public string Contents { get; set; }

        /// <summary>
        /// Таблица-значение =ИдРК= карточки документа-отправителя
        /// </summary>
        [Column("CARD_REG_ISN")]
        public int Card_Reg_Isn { get; set; }

        /// <summary>
        /// id пользователя из таблицы СЭД
        /// </summary>
        [Column("USER_ISN_SED")]
        public int UserIsnSED { get; set; }

        /// <summary>
        /// id пользователя из таблицы Users
        /// </summary>
        [Column("USER_ID_MELVILIA")]
        public int UserIdMELVILIA { get; set; }

        /// <summary>
        /// Признак скрытия
        /// </summary>
        [Column("HIDDEN")]
        [Required]
        public bool Hidden { get; set; }

        /// <summary>
        /// Статус отправки сообщения
        /// </summary>
        [Required]
        public OutMessageStatus Status { get; set; }

        /// <summary>
        /// Дата обновления статуса
        /// </summary>
        [Required]
        public DateTime StatusDate { get; set; }

        /// <summary>
        /// Стадия прогреса отправки
        /// </summary>
        [Required]
        public int SentProgressValue { get; set; }

        /// <summary>
        /// Максимально возможная стадия процесса отправки
        /// </summary>
        [Required]
        public int SentProgressTotal { get; set; }

        /// <summary>
        /// Код ошибки создания исходящего
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Описание ошибки создания исходящего
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// Признак, что удален
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Признак, что отправлен с ОАИС
        /// </summary>
        public bool IsOais { get; set; }

        /// <summary>
        /// Объём файлов пакета в байтах (заполняется при создании заявки, в таблице не хранится)
        /// </summary>
        [NotMapped]
        public long FileDataSize { get; set; }

        /// <summary>
        /// Количество файлов пакета (в таблице не хранится)
        /// </summary>
        [NotMapped]
        public int FilesCount { get; set; }

        /// <summary>
        /// Количество файлов пакета с ЭЦП (в таблице не хранится)
        /// </summary>
        [NotMapped]
        public int FilesWithEdsCount { get; set; }

        /// <summary>
        /// Количество обработанных файлов (в таблице не хранится)
        /// </summary>
        [NotMapped]
        public int FilesProcessed { get; set; }

        /// <summary>
        /// Устанавливает состояние сообщения
        /// </summary>
        /// <param name="status"></param>
        public void SetStatus(OutMessageStatus status)
        {
            Status = status;
            StatusDate = DateTime.Now;
        }
    }
}
