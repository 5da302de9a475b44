/*
 * Message recipient: ids, system details, references under the "referred" key, and a private
 * person or an organization. Nothing here requires that only one of the two is set.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InReceiver30 : IReferredsContainer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Sys_Id { get; set; }
        public string System { get; set; }
        public string System_Details { get; set; }
        [JsonProperty("referred")]
        public List<InReferred30> Referreds { get; set; }
        public InPrivatePerson30 PrivatePerson { get; set; }
        public InOrganization30 Organization { get; set; }
    }
}
