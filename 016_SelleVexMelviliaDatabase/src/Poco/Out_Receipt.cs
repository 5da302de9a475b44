using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;
using SelleVex.Parameters;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// class
    /// </summary>
    [Table("OUT_RECEIPT")]
    public class Out_Receipt : Base_Receipt
    {
        /// <summary>
        /// MESSAGE_ID
        /// </summary>
        [Column("MESSAGE_ID")]
        [Required]
        public int Message_Id { get; set; }

        /// <summary>
        /// ORDERNUM
        /// </summary>
        [Column("ORDERNUM")]
        [Required]
        public byte Ordernum { get; set; }

        /// <summary>
        /// RECEIPT_GUID
        /// </summary>
        [Column("RECEIPT_GUID")]
        [Required]
        [MaxLength(36)]
        public string ReceiptGuid { get; set; }

        /// <summary>
        /// DATE_SENT
        /// </summary>
        [Required]
        public DateTime DateSent { get; set; }

        /// <summary>
        /// ERRORCODE
        /// </summary>
        [Column("ERRORCODE")]
        [Required]
        public short Errorcode { get; set; }

        /// <summary>
        /// ACK_RESULT
        /// </summary>
        [Column("ACK_RESULT")]
        [Required]
        public string Ack_Result { get; set; }

        /// <summary>
        /// SMDO_STATUS
        /// </summary>
        [Column("SMDO_STATUS")]
        [Required]
        public MessageStatus Smdo_Status { get; set; }

        /// <summary>
        /// сведения маршрутизатора об абоненте, которому отправлены данные квитанции
        /// </summary>
        public int RouterId { get; set; }

        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public int UserIdMELVILIA { get; set; }

        /// <summary>
        /// STATUS
        /// </summary>
        public SentStatusKind SentStatus { get; set; } = SentStatusKind.NotSent;


        /// <summary>
        /// FillBy
        /// </summary>
        // ReSharper disable once TooManyArguments
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public void FillBy(int msgId, byte orderNum, string receiptGuid, DateTime creationDate, short errorCode,
            string ackResult, MessageStatus receiptStatus, SentStatusKind sentStatus, string parentId, string packageId)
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
