using System;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Чистка БД
    /// </summary>
    [Table("DATA_CLEANING")]
    public class DataCleaning : BaseEntity
    {
        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// Логин пользователя
        /// </summary>
        public string UserLogin { get; set; }
        /// <summary>
        /// Имя хоста (брокера)
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// Дата начала поиска в БД
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Дата окончания поиска в БД
        /// </summary>
        public DateTime? FinishDate { get; set; }
        /// <summary>
        /// Тип чистки
        /// </summary>
        public DBCleaningType TypeCleaning { get; set; }
        /// <summary>
        /// Число подходящих пакетов
        /// </summary>
        public int NumberOfPackages { get; set; }
        /// <summary>
        /// Дата начала чистки
        /// </summary>
        public DateTime StartCleaning { get; set; }
        /// <summary>
        /// Дата окончания чистки
        /// </summary>
        public DateTime? FinishCleaning { get; set; }
        /// <summary>
        /// Была ли ошибка при чистке
        /// </summary>
        public bool? IsError { get; set; }
        /// <summary>
        /// Число удаленных пакетов
        /// </summary>
        public int? NumberOfDelPackages { get; set; }
        /// <summary>
        /// Прервано ли удаление
        /// </summary>
        public bool? IsStopDelete { get; set; }
    }
}
