using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using SelleVex.Extensions;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Описывает сущность данных таблицы "OUT_EDSES"
    /// </summary>
    [Table("OUT_EDSES")]
    public class Out_Eds : BaseAuditableEntity
    {
        /// <summary>
        /// Файл
        /// </summary>
        public Out_File OutFile { get; set; }

        /// <summary>
        /// Идентификатор присоединенного файла в Дело
        /// </summary>
        public int Isn { get; set; }

        /// <summary>
        /// Владелец ЭП
        /// </summary>
        public string CERTIFICATE_OWNER { get; set; }

        /// <summary>
        /// Хэш
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Статус отправки ЭП
        /// </summary>
        public SentStatusKind SentStatus { get; set; }

        /// <summary>
        /// Дата и время подписания сообщения ЭП
        /// </summary>
        public string SignDate { get; set; }
    }
}
