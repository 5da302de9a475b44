using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Электронные подписи для исходящих сообщений СМДО
    /// </summary>
    [Table("OUT_EDSES")]
    public class Out_Eds : BaseAuditableEntity
    {
        /// <summary>
        /// Файл исходящего сообщения
        /// </summary>
        public Out_File OutFile { get; set; }
        /// <summary>
        /// Идентификатор файла в Djeki
        /// </summary>
        public int Isn { get; set; }
        /// <summary>
        /// Владелец
        /// </summary>
        public string CERTIFICATE_OWNER { get; set; }
        /// <summary>
        /// Хэш
        /// </summary>
        public string Hash { get; set; }
        /// <summary>
        /// Статус отправки
        /// </summary>
        public SentStatusKind SentStatus { get; set; }
        /// <summary>
        /// Дата
        /// </summary>
        public string SignDate { get; set; }
    }
}
