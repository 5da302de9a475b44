using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Запись последней активности пользователя
    /// </summary>
    [Table("MELVILIA_USER_ACTIVITIES")]
    public class Melvilia_User_Activity : BaseEntity
    {
        /// <summary>
        /// Идентификатор юзера
        /// </summary>
        [Required]
        public int UserId { get; set; }
        /// <summary>
        /// Дата последнего действия
        /// </summary>
        [Required]
        public DateTime LastActivity { get; set; }
        /// <summary>
        /// Логин пользователя
        /// </summary>
        [Required]
        public string UserLogin { get; set; }
        /// <summary>
        /// Имя хоста (брокера)
        /// </summary>
        [Required]
        public string Host { get; set; }
    }
}
