/*
 * Maps table OWNER_STREAM_NEXT with the same BaseOwnerStream columns as StreamOwnerActual.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase.Poco
{
    [Table("OWNER_STREAM_NEXT")]
    public class StreamOwnerNext : BaseOwnerStream { }
}
