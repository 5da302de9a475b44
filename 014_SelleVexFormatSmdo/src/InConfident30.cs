/*
 * Confidentiality marker mapping "value", "flag" and "numcopy". The flag is read into the FlagKind
 * enum; numcopy stays text.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class InConfident30
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("flag")]
        public FlagKind Flag { get; set; }
        [JsonProperty("numcopy")]
        public string Numcopy { get; set; }
    }
}
