/*
 * Maps table OWNER_STREAM_ACTUAL, taking all its columns unchanged from BaseOwnerStream.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase.Poco
{
    [Table("OWNER_STREAM_ACTUAL")]
    public class StreamOwnerActual : BaseOwnerStream { }
}
