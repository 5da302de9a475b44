/*
 * Note attached to a folder, holding only its text value.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InNote30
    {
        public string Value { get; set; }
    }
}
