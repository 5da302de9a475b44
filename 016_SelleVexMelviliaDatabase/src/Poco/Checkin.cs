using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Блокировки (CHECK IN )
    /// </summary>
    [Table("CHECKIN")]
    public sealed class Checkin
    {
        /// <summary>
        /// Тип операции
        /// </summary>
        [Required]
        public CheckinOperationType OperationType { get; set; }
        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        public int UserId { get; set; } /// <summary>
                                        /// Дата и время операции
                                        /// </summary>
        [Required]
        public DateTime OperationDate { get; set; } = DateTime.Now;
        /// <summary>
        /// Тип объекта, с которым идет работа
        /// </summary>
        public CheckinTargetType TargetType { get; set; }
        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        public int TargetTypeID { get; set; }
    }
}
