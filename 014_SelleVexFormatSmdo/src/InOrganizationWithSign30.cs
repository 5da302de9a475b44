/*
 * Author organization whose lower-case property names serve as its JSON keys, paired with address,
 * contacts and the officials who signed.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;

    public sealed class InOrganizationWithSign30
    {
        public string organization_string { get; set; }
        public string fullname { get; set; }
        public string shortname { get; set; }
        public string ownership { get; set; }
        public InAddress30 Address { get; set; }
        public List<InEcontact30> Econtact { get; set; }
        public List<InOfficialPersonWithSign30> OfficialPersonWithSign { get; set; }
    }
}
