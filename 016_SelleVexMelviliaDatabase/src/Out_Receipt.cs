using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using SelleVex.Enumerates;
using SelleVex.Parameters;
using System;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Описывает сущность данных таблицы "OUT_RECEIPT"
    /// </summary>
    [Table("OUT_RECEIPT")]
    public class Out_Receipt : Base_Receipt
    {
        /// <summary>
        /// id исходящего сообщения из таблицы Out_Message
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
        /// Идентификатор квитанции (GUID)
        /// </summary>
        [Column("RECEIPT_GUID")]
        [MaxLength(36)]
        [Required]
        public string ReceiptGuid { get; set; }

        /// <summary>
        /// Дата формирования
        /// </summary>
        [Required]
        public DateTime DateSent { get; set; }

        /// <summary>
        /// Код ошибки доставки сообщения
        /// </summary>
        [Column("ERRORCODE")]
        [Required]
        public short Errorcode { get; set; }

        /// <summary>
        /// Результат обработки сообщения
        /// </summary>
        [Column("ACK_RESULT")]
        [Required]
        public string Ack_Result { get; set; }

        /// <summary>
        /// Статус сообщения СМДО
        /// </summary>
        [Column("SMDO_STATUS")]
        [Required]
        public MessageStatus Smdo_Status { get; set; }

        /// <summary>
        /// Статус отправки ЭП
        /// </summary>
        public SentStatusKind SentStatus { get; set; } = SentStatusKind.Создана;

        /// <summary>
        /// Id маршрута
        /// </summary>
        public int RouterId { get; set; }

        /// <summary>
        /// служит для сортировки в Признаках документа
        /// </summary>
        public int UserIdMELVILIA { get; set; }

        /// <summary>
        /// Заполнение информации по квитанции
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="orderNum"></param>
        /// <param name="receiptGuid"></param>
        /// <param name="creationDate"></param>
        /// <param name="errorCode"></param>
        /// <param name="ackResult"></param>
        /// <param name="receiptStatus"></param>
        /// <param name="sentStatus"></param>
        /// <param name="parentId"></param>
        /// <param name="packageId"></param>
        public void FillBy(
            int msgId,
            byte orderNum,
            string receiptGuid,
            DateTime creationDate,
            short errorCode,
            string ackResult,
            MessageStatus receiptStatus,
            SentStatusKind sentStatus,
            string parentId,
            string packageId)
        {
            Message_Id = msgId;
            Ordernum = orderNum;
            ReceiptGuid = receiptGuid;
            DateSent = creationDate;
            Errorcode = errorCode;
            Ack_Result = ackResult;
            Smdo_Status = receiptStatus;
            SentStatus = sentStatus;
            UserIdMELVILIA = SharedSettings.Current.UserId;
            ParentId = parentId;
            PackageId = packageId;
        }
    }
}
