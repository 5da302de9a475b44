/*
 * Official position: department, post, separator and a combined value. Each is mapped to a
 * lower-case JSON key and kept as text.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class InOfficial30
    {
        [JsonProperty("department")]
        public string Department { get; set; }
        [JsonProperty("post")]
        public string Post { get; set; }
        [JsonProperty("separator")]
        public string Separator { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
