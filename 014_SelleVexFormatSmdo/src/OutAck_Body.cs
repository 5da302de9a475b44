/*
 * Wraps the acknowledgement envelope under the envelop key.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public sealed class OutAck_Body
    {
        [JsonProperty("envelop")]
        public OutAck_Envelop Envelop { get; set; }
    }
}
