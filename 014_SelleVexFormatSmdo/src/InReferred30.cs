/*
 * Reference to another document by id number, registration number, task number and reference type,
 * each mapped to an explicit JSON key.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class InReferred30
    {
        [JsonProperty("idnumber")]
        public string IdNumber { get; set; }
        [JsonProperty("regNumber")]
        public InRegNumber30 RegNumber { get; set; }
        [JsonProperty("taskNumber")]
        public InTaskNumber30 TaskNumber { get; set; }
        [JsonProperty("retype")]
        public string Retype { get; set; }
    }
}
