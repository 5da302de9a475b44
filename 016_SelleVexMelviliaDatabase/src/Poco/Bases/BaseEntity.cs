/*
 * Integer primary key in column ID, inherited by each derived entity.
 */
namespace SelleVex.MelviliaDatabase.Poco.Bases
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Enumerates;

	public abstract class BaseEntity : IIdentityContainer
	{
		/// <summary>
		/// The database assigns it on insert.
		/// </summary>
		[Key]
		[Column("ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }
	}
}
