/*
 * Organization with its identifying strings, official persons, address and contacts. The four text
 * names use explicit lower-case keys; the remaining members rely on Newtonsoft's default name
 * matching.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InOrganization30
    {
        [JsonProperty("organization_string")]
        public string Organization_String { get; set; }
        [JsonProperty("fullname")]
        public string Fullname { get; set; }
        [JsonProperty("shortname")]
        public string Shortname { get; set; }
        [JsonProperty("ownership")]
        public string Ownership { get; set; }
        public List<InOfficialPerson30> OfficialPerson { get; set; }
        public InAddress30 Address { get; set; }
        public List<InEcontact30> Econtact { get; set; }
    }
}
