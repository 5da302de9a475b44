/*
 * Holds a confidentiality marking as a text value, an integer flag and a copy number kept as text.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class Confident30
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("flag")]
        public int Flag { get; set; }

        [JsonProperty("numcopy")]
        public string Numcopy { get; set; }
    }
}
