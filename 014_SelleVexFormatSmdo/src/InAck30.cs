/*
 * Two result entries with the same shape, mapping "value" and "errorcode". A missing errorcode
 * leaves ErrorCode at 0.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class InAckResult30
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }
    }

    public sealed class InAckResult30Test
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }
    }
}
