/*
 * Describes an organization by its display string, full and short names, ownership, address and
 * contacts.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class Organization30
    {
        public Organization30()
        {
        }

        /// <summary>
        /// The one given name fills both organization_string and fullname. shortname, ownership,
        /// address and contacts stay null.
        /// </summary>
        public Organization30(string receiverName)
        {
            organization_string = receiverName;
            fullname = receiverName;
        }

        public string organization_string { get; set; }

        public string fullname { get; set; }

        public string shortname { get; set; }

        public string ownership { get; set; }

        [JsonProperty("address")]
        public OutAddress30 Address { get; set; }

        [JsonProperty("econtact")]
        public List<Econtact30> Econtact { get; set; }
    }
}
