/*
 * Describes an incoming validator as an attestation text plus an organization, a private person
 * and a document number.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InValidator30
    {
        public string Attestation { get; set; }

        public InAuthorOrganization30 OrganizationWithSign { get; set; }

        public InPrivatePersonWithSign30 PrivatePersonWithSign { get; set; }

        public InDocNumber30 DocNumber { get; set; }
    }
}
