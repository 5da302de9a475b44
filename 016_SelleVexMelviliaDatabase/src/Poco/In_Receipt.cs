using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Служебные документы входящих сообщений
    /// </summary>
    [Table("IN_RECEIPT")]
    public class In_Receipt : Base_Receipt
    {
        /// <summary>
        /// MESSAGE_ID
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public int MESSAGE_ID { get; set; }
        /// <summary>
        /// ADDRESSEE_ID
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public int? ADDRESSEE_ID { get; set; }
        /// <summary>
        /// GUID
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string RECEIPT_GUID { get; set; }
        /// <summary>
        /// DATE_SENT
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public System.DateTime DateSent { get; set; }
        /// <summary>
        /// ERROR_CODE
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public int ERROR_CODE { get; set; }
        /// <summary>
        /// ACK_RESULT
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string ACK_RESULT { get; set; }
        /// <summary>
        /// SMDO_STATUS
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public MessageStatus STATUS { get; set; }
        /// <summary>
        /// Идентификатор пользователя ПОС
        /// </summary>
        [Required]
        public int UserIdStream { get; set; }
        /// <summary>
        /// IS_FAILED
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public bool IsFailed { get; set; }
        /// <summary>
        /// SENDER_NAME
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string SENDER_NAME { get; set; }
        /// <summary>
        /// SENDER_ID
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string SENDER_ID { get; set; }
        /// <summary>
        /// SENDER_ID_ABONENT
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string SENDER_ID_ABONENT { get; set; }
        /// <summary>
        /// SENDER_CODE
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string SENDER_CODE { get; set; }
        /// <summary>
        /// REG_NUMBER
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string REG_NUMBER { get; set; }
        /// <summary>
        /// REGDATE
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public System.DateTime? REGDATE { get; set; }
        /// <summary>
        /// FAIL_REASON
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string REASON { get; set; }
        /// <summary>
        /// Идентификатор пакета
        /// </summary>
        public string AckMessageGuid { get; set; }
    }
}
