using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// for any receipts
    /// </summary>
    public class Base_Receipt : BaseAuditableEntity
    {
        /// <summary>
        /// Идентификатор родителя
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// Идентификатор пакета
        /// </summary>
        public string PackageId { get; set; }
    }
}
