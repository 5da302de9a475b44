/*
 * Registration number and its date, both kept as unparsed strings.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InRealRegNumber30
    {
        public string value { get; set; }
        public string regdate { get; set; }
    }
}
