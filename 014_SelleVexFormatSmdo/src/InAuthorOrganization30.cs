/*
 * Same shape as InAuthor30: a single InOrganizationWithSign30 wrapper.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InAuthorOrganization30
    {
        public InOrganizationWithSign30 OrganizationWithSign { get; set; }
    }
}
