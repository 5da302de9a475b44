/*
 * Builds the acknowledgement header with one sender and exactly one receiver. It has the same
 * shape as Header30, but gives explicit JSON keys for the counters.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class OutAck_Header
    {
        public OutAck_Header(string senderName, string receiverCode, string receiverName)
        {
            // Both counters are set to 0 explicitly, equal to the int default.
            Msg_type = 0;
            Msg_acknow = 0;
            Sender = new Sender30(senderName);
            Receiver = new List<Receiver30>() { new Receiver30(receiverCode, receiverName) };
        }

        [JsonProperty("msg_type")]
        public int Msg_type { get; set; }

        [JsonProperty("msg_acknow")]
        public int Msg_acknow { get; set; }

        [JsonProperty("sender")]
        public Sender30 Sender { get; set; }

        [JsonProperty("receiver")]
        public List<Receiver30> Receiver { get; set; }
    }
}
