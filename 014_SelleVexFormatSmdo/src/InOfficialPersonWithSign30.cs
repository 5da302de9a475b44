/*
 * Signing official: name, positions, ranks, address and contacts, plus a sign date read from the
 * camel-case "signDate" key.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InOfficialPersonWithSign30
    {
        public InName30 Name { get; set; }
        public List<InOfficial30> Official { get; set; }
        public List<InRank30> Rank { get; set; }
        public InAddress30 Address { get; set; }
        public List<InEcontact30> Econtact { get; set; }
        [JsonProperty("signDate")]
        public InSignDate30 SignDate { get; set; }
    }
}
