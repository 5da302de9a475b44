using System;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Таблица данных очистки входящих документов
    /// </summary>
    [Table("DATA_CLEANING")]
    public class DataCleaning : BaseEntity
    {
        /// <summary>
        /// id пользователя
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Логин пользователя
        /// </summary>
        public string UserLogin { get; set; }

        /// <summary>
        /// Хост
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Дата начала анализа выбранных документов перед очисткой
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания анализа
        /// </summary>
        public DateTime? FinishDate { get; set; }

        /// <summary>
        /// Тип чистки
        /// </summary>
        public DBCleaningType TypeCleaning { get; set; }

        /// <summary>
        /// Количество выбранны пакетов методом анализа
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
        /// Наличие ошибки при чистке
        /// </summary>
        public bool? IsError { get; set; }

        /// <summary>
        /// Количество реально удаленных пакетов
        /// </summary>
        public int? NumberOfDelPackages { get; set; }

        /// <summary>
        /// Признак остановки очистки
        /// </summary>
        public bool? IsStopDelete { get; set; }
    }
}
