using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Базовый класс для владельца потока
    /// </summary>
    public abstract class BaseOwnerStream : BaseAuditableEntity
    {

        /// <summary>
        /// id обслуживаемого пользователя
        /// </summary>
        [Required]
        [Column("UserIdStream")]
        public int UserId { get; set; }


        /// <summary>
        /// Наименование хоста
        /// </summary>
        [Required]
        public string Host { get; set; }

        /// <summary>
        /// Уникальный системный ключ
        /// </summary>
        [Required]
        public Guid SysKey { get; set; }

    }
}
