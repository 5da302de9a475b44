/*
 * Pairs a content value with a reference id, both carried as plain text.
 */
using Newtonsoft.Json;
namespace SelleVex.FormatSmdo
{
    public sealed class Data30
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("referenceid")]
        public string Referenceid { get; set; }
    }
}
