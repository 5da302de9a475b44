using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
	/// <summary>
	/// Базовый класс
	/// </summary>
	public abstract class BaseEntity : IIdentityContainer
	{
		/// <summary>
		/// Db-идентификатор
		/// </summary>
		[Column("ID")]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }
	}
}
