using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Входящие документы
    /// </summary>
    [Table("IN_MESSAGES_JSONS")]
    public class In_Message_Json : Base_In_Message
    {
        /// <summary>
        /// Входящее сообщение
        /// </summary>
        [Required] // ReSharper disable once InconsistentNaming
        public int InMessageId { get; set; }
        /// <summary>
        /// JSON документ
        /// </summary>
        [Required]
        public string Content { get; set; }
    }
}
