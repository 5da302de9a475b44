/*
 * Registration history entry: id number, registering organization and its registration number.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InRegHistory30
    {
        public string idnumber { get; set; }
        public InOrganizationOnly30 organizationOnly { get; set; }
        public InRegNumber30 regNumber { get; set; }
    }
}
