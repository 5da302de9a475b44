using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Таблица просмотра входящих сообщений т.н. необработанных документов
    /// </summary>
    [Table("IN_MESSAGE_VIEWED")]
    public class In_Message_Viewed : BaseAuditableEntity
    {
        /// <summary>
        /// id входящего сообщения
        /// </summary>
        [Required]
        public int MESSAGE_ID { get; set; }

        /// <summary>
        /// id пользователя из таблицы Users
        /// </summary>
        [Required]
        public int UserIdMELVILIA { get; set; }

        /// <summary>
        /// Дата просмотра файла
        /// </summary>
        [Required]
        public DateTime VIEW_DATE { get; set; }
    }
}
