/*
 * Electronic contact: an optional EcontactKind type and its value text.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InEcontact30
    {
        public EcontactKind? Type { get; set; }
        public string Value { get; set; }
    }
}
