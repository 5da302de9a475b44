using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Сущность для входящих квитанций
    /// </summary>
    [Table("IN_RECEIPT")]
    public class In_Receipt : Base_Receipt
    {
        /// <summary>
        /// id сообщения из таблицы In_Message
        /// </summary>
        public int MESSAGE_ID { get; set; }

        /// <summary>
        /// id отправителя
        /// </summary>
        public int? ADDRESSEE_ID { get; set; }

        /// <summary>
        /// Идентификатор отправленного сообщения (GUID)
        /// </summary>
        public string RECEIPT_GUID { get; set; }

        /// <summary>
        /// Дата отправки квитанции
        /// </summary>
        public DateTime DateSent { get; set; }

        /// <summary>
        /// Код ошибки доставки сообщения
        /// </summary>
        public int ERROR_CODE { get; set; }

        /// <summary>
        /// Результат обработки сообщения
        /// </summary>
        public string ACK_RESULT { get; set; }

        /// <summary>
        /// Статус квитанции
        /// </summary>
        public MessageStatus STATUS { get; set; }

        /// <summary>
        /// id обслуживаемого пользователя
        /// </summary>
        [Required]
        public int UserIdStream { get; set; }

        /// <summary>
        /// Признак, что произошла ошибка доставки входящего
        /// </summary>
        public bool IsFailed { get; set; }

		/// <summary>
		/// Наименование отправителя
		/// </summary>
		public string SENDER_NAME { get; set; }

        #region ACK_INFO

        /// <summary>
        /// Идентификатор отправителя
        /// </summary>
        public string SENDER_ID { get; set; }

        /// <summary>
        /// Идентификатор абонента
        /// </summary>
        public string SENDER_ID_ABONENT { get; set; }

        /// <summary>
        /// Сокращенное наименование корреспондента в виде кода
        /// </summary>
        public string SENDER_CODE { get; set; }

        /// <summary>
        /// Номер обращения в =Дело=
        /// </summary>
        public string REG_NUMBER { get; set; }

        /// <summary>
        /// Дата регистрации документа
        /// </summary>
        public DateTime? REGDATE { get; set; }

        /// <summary>
        /// Причина отторжения документа
        /// </summary>
        public string REASON { get; set; }

        /// <summary>
        ///  Идентификатор сообщения, к которому относится квитанция
        /// </summary>
        public string AckMessageGuid { get; set; }

        #endregion
    }
}
