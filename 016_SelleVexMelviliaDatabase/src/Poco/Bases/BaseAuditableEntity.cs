/*
 * Adds creation and change timestamps to identity-keyed derived entities.
 */
using System;

namespace SelleVex.MelviliaDatabase.Poco.Bases
{
    using System.ComponentModel.DataAnnotations;

    public abstract class BaseAuditableEntity : BaseEntity
    {
	    public BaseAuditableEntity()
	    {
		    // Local machine time, not UTC; CHANGE_DATE starts null.
		    CREATE_DATE = DateTime.Now;
	    }

		[Required]
		public DateTime? CREATE_DATE { get; set; }

		public DateTime? CHANGE_DATE { get; set; }
	}
}
