/*
 * Rank entry holding only its text value.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InRank30
    {
        public string value { get; set; }
    }
}
