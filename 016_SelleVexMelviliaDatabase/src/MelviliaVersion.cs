/*
 * Maps one database row with a required major and minor version number onto an entity derived from
 * BaseEntity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
  /// <summary>
  /// Bound to the MELVILIA_VERSION table; a new, unset instance reads as version 0.0.
  /// </summary>
  [Table("MELVILIA_VERSION")]
  public class MelviliaVersion : BaseEntity
  {
    /// <summary>
    /// Major version
    /// </summary>
    [Required]
    public int MajorVersion { get; set;} = 0;
    /// <summary>
    /// Minor version
    /// </summary>
    [Required]
    public int MinorVersion { get; set;} = 0;
  }
}
