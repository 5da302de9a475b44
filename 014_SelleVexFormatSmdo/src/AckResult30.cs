/*
 * Holds one acknowledgement result as an integer error code plus a text value, serialized under
 * the lowercase keys value and errorcode.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class AckResult30
    {
        public AckResult30()
        {
        }
        public AckResult30(int errorcode, string ackResult)
        {
            Value = ackResult;
            ErrorCode = errorcode;
        }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }
    }
}
