using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Класс описывающий таблицу информации по пользователям
    /// </summary>
    [Table("MELVILIA_USER_ACTIVITIES")]
    public class Melvilia_User_Activity : BaseEntity
    {
        /// <summary>
        /// id пользователя
        /// </summary>
        [Required]
        public int UserId { get; set; }

        /// <summary>
        /// Дата и время последней активности пользователя
        /// </summary>
        [Required]
        public DateTime LastActivity { get; set; }

        /// <summary>
        /// Логин пользователя
        /// </summary>
        [Required]
        public string UserLogin { get; set; }

        /// <summary>
        /// Хост
        /// </summary>
        [Required]
        public string Host { get; set; }
    }
}
