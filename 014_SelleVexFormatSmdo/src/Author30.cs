/*
 * Describes a document author. The constructor fills only the organization-with-sign part from an
 * EdRcOut and leaves PrivatePersonWithSign and OutNumber null.
 */
using SylaVia;

using Newtonsoft.Json;


namespace SelleVex.FormatSmdo
{
    public sealed class Author30
    {
        public Author30()
        {
        }

        /// <summary>
        /// correspNumber defaults to 0, which selects the first correspondent when rc is of the
        /// Входящий kind.
        /// </summary>
        public Author30(EdRcOut rc, string currentOrganizName, int correspNumber = 0)
        {
            OrganizationWithSign = new OrganizationWithSign30(rc, currentOrganizName, correspNumber);
        }

        [JsonProperty("organizationWithSign")]
        public OrganizationWithSign30 OrganizationWithSign { get; set; }

        [JsonProperty("privatePersonWithSign")]
        public PrivatePersonWithSign30 PrivatePersonWithSign { get; set; }

        [JsonProperty("outNumber")]
        public OutNumber30 OutNumber { get; set; }
    }
}
