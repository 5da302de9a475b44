/*
 * Describes one signing official: name, positions, ranks, address, electronic contacts and signing
 * date.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class OfficialPersonWithSign30
    {
        public OfficialPersonWithSign30()
        {
        }

        /// <summary>
        /// Fills only Name, through Name30. The lists, the address and the sign date stay null.
        /// </summary>
        public OfficialPersonWithSign30(object name)
        {
            Name = new Name30(name);
        }

        [JsonProperty("name")]
        public Name30 Name { get; set; }

        [JsonProperty("official")]
        public List<Official30> Official { get; set; }

        [JsonProperty("rank")]
        public List<Rank30> Rank { get; set; }

        [JsonProperty("address")]
        public OutAddress30 Address { get; set; }

        [JsonProperty("econtact")]
        public List<Econtact30> Econtact { get; set; }

        [JsonProperty("signDate")]
        public SignDate30 SignDate { get; set; }
    }
}
