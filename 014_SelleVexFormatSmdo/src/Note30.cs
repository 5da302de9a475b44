/*
 * Wraps a single note text under the value key.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class Note30
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
