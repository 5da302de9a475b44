/*
 * Control-set block with supplement, version and date, all kept as strings.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InControlset30
    {
        public string Supplement { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
    }
}
