/*
 * Wraps a single integrity value string under the value key.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class Integrity30
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
