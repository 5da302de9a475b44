using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using System;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Таблица проверки на одновременный запуск ПОД и ПО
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
        /// Пользователь
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Дата и время
        /// </summary>
        [Required]
        public DateTime OperationDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Тип объекта
        /// </summary>
        public CheckinTargetType TargetType { get; set; }

        /// <summary>
        /// ID сущности в ИПО
        /// </summary>
        public int TargetTypeID { get; set; }
    }
}
