/*
 * Holds the inner body, which can carry a document and an acknowledgement; both start null.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class OutAck_Envelop_Body
    {
        [JsonProperty("document")]
        public Document30 Document { get; set; }

        [JsonProperty("acknowledgement")]
        public OutAck_Acknowledgement Acknowledgement { get; set; }
    }
}
