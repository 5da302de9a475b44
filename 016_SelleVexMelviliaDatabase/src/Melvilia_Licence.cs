using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Модель описывает сущность данных таблицы лицензий
	/// </summary>
	[Table("MELVILIA_LICENCES")]
	public class Melvilia_Licence : BaseAuditableEntity
	{
		/// <summary>
		/// Уникальный ключ
		/// </summary>
		[Required]
		public string Key { get; set; }

		/// <summary>
		/// Дата истечения
		/// </summary>
		[Required]
		public DateTime ExpiredTs { get; set; } = DateTime.Today;

		/// <summary>
		/// Количество пользователей
		/// </summary>
		[Range(1, 999)]
		[Required]
		public int MaxUsersCount { get; set; } = 1;
	}
}
