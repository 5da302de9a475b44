/*
 * Member-for-member copy of InPrivatePerson30, including the "signDate" mapping. doc_date likewise
 * stays text, and nothing here checks that a sign date is present.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InPrivatePersonWithSign30
    {
        public string inn { get; set; }
        public string doc_kind { get; set; }
        public string doc_num { get; set; }
        public string doc_org { get; set; }
        public string doc_date { get; set; }
        public InName30 Name { get; set; }
        public List<InRank30> Rank { get; set; }
        public InAddress30 Address { get; set; }
        public List<InEcontact30> Econtact { get; set; }

        [JsonProperty("signDate")]
        public InSignDate30 SignDate { get; set; }
    }
}
