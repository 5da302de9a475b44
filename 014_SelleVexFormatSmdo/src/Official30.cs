/*
 * Describes one official position as a value text with department, post and separator strings.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class Official30
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("department")]
        public string Department { get; set; }

        [JsonProperty("post")]
        public string Post { get; set; }

        [JsonProperty("separator")]
        public string Separator { get; set; }
    }
}
