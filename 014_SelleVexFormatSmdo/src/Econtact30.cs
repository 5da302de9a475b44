/*
 * Holds one electronic contact as a value string and a type string.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class Econtact30
    {
        public Econtact30()
        {
        }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
