/*
 * In_Message subclass that NotMapped keeps out of the database model; adds no members.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase.Poco
{
    [NotMapped]
    public class In_Message_ForQueries : In_Message { }
}
