using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Класс входящих сообщений в json-формате
    /// </summary>
    [Table("IN_MESSAGES_JSONS")]
    public class In_Message_Json : Base_In_Message
    {
        /// <summary>
        /// ID входящего сообщения
        /// </summary>
        [Required]
        public int InMessageId { get; set; }

        /// <summary>
        /// Контент входящего сообщения
        /// </summary>
        [Required]
        public string Content { get; set; }
    }
}
