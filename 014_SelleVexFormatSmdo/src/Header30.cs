/*
 * Builds the message header from names and a receiver code, with one sender and a one-entry
 * receiver list.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class Header30
    {
        public Header30()
        {
        }

        public Header30(string senderName, string receiverCode, string receiverName)
        {
            // Both counters are set to 0 explicitly, the same as the int default. The receiver
            // list always starts with exactly one entry.
            msg_type = 0;
            msg_acknow = 0;
            Sender = new Sender30(senderName);
            Receiver = new List<Receiver30>() { new Receiver30(receiverCode, receiverName) };
        }

        public int msg_type { get; set; }

        public int msg_acknow { get; set; }

        [JsonProperty("sender")]
        public Sender30 Sender { get; set; }

        [JsonProperty("receiver")]
        public List<Receiver30> Receiver { get; set; }
    }
}
