/*
 * Integrity record holding a single string value.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InIntegrity30
    {
        public string Value { get; set; }
    }
}
