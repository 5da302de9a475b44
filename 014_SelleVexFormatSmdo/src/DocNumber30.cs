/*
 * Ties a kind text to an organization and a registration number for one document number entry.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class DocNumber30
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("organizationOnly")]
        public OrganizationOnly30 OrganizationOnly { get; set; }

        [JsonProperty("regNumber")]
        public RegNumber30 RegNumber { get; set; }
    }
}
