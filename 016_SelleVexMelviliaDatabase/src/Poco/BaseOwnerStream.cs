using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Владелец потока
    /// </summary>
    public abstract class BaseOwnerStream : BaseAuditableEntity
    {
        /// <summary>
        /// Идентификатор пользователя ПОС
        /// </summary>
        [Required]
        [Column("UserIdStream")]
        public int UserId { get; set; }
        /// <summary>
        /// Имя хоста
        /// </summary>
        [Required]
        public string Host { get; set; }
        /// <summary>
        /// Системный ключ
        /// </summary>
        [Required]
        public Guid SysKey { get; set; }
    }
}
