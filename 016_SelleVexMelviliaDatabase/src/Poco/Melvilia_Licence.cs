using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Запись доступных соединений ИПО
    /// </summary>
    [Table("MELVILIA_LICENCES")]
    public class Melvilia_Licence : BaseAuditableEntity
    {
        /// <summary>
        /// Ключ лицензии
        /// </summary>
        [Required]
        public string Key { get; set; }
        /// <summary>
        /// Дата истечения срока действия ключа
        /// </summary>
        [Required]
        public DateTime ExpiredTs { get; set; } = DateTime.Today;
        /// <summary>
        /// Максимально допустимое число подключений пользователя
        /// </summary>
        [Required]
        [Range(1, 999)]
        public int MaxUsersCount { get; set; } = 1;
    }
}
