using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Просмотренные входящие документы
    /// </summary>
    [Table("IN_MESSAGE_VIEWED")]
    public class In_Message_Viewed : BaseAuditableEntity
    {
        /// <summary>
        /// MESSAGE_ID
        /// </summary>
        [Required]
        public int MESSAGE_ID { get; set; }
        /// <summary>
        /// USER_IDIPO
        /// </summary>
        [Required]
        public int UserIdMELVILIA { get; set; }
        /// <summary>
        /// VIEW_DATE
        /// </summary>
        [Required]
        public DateTime VIEW_DATE { get; set; }
    }
}
