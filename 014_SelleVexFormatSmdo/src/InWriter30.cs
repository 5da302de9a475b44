/*
 * Holds an incoming writer through an organization slot and a private person slot.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InWriter30
    {
        public InOrganization30 Organization { get; set; }

        public InPrivatePerson30 PrivatePerson { get; set; }
    }
}
