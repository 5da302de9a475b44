/*
 * Document number entry that holds only its Kind as a string.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InDocNumber30
    {
        public string Kind { get; set; }
    }
}
