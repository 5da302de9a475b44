/*
 * Author entry wrapping one organization together with its signing officials.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InAuthor30
    {
        public InOrganizationWithSign30 OrganizationWithSign { get; set; }
    }
}
