/*
 * Describes an organization with no signer list: display string, full and short names, ownership,
 * address and electronic contacts, each under an explicit lowercase JSON key.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class OrganizationOnly30
    {
        [JsonProperty("organization_string")]
        public string Organization_string { get; set; }

        [JsonProperty("fullname")]
        public string Fullname { get; set; }

        [JsonProperty("shortname")]
        public string ShortName { get; set; }

        [JsonProperty("ownership")]
        public string Ownership { get; set; }

        [JsonProperty("address")]
        public OutAddress30 Address { get; set; }

        [JsonProperty("econtact")]
        public List<Econtact30> Econtact { get; set; }
    }
}
