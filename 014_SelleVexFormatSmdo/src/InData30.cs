/*
 * Transfer payload: a reference id and its value, both kept as raw strings.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InData30
    {
        public string referenceid { get; set; }
        public string value { get; set; }
    }
}
