/*
 * Envelope header holding the message type, acknowledgement setting, sender and receivers.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InEnvelopHeader30
    {
        public int Msg_Type { get; set; }
        /// <summary>
        /// Defaults to Необходимо when the key is absent; an explicit null clears it.
        /// </summary>
        public MsgAckNowKind? Msg_AckNow { get; set; } = MsgAckNowKind.Необходимо;
        public InSender30 Sender { get; set; }

        public List<InReceiver30> Receiver { get; set; }
    }
}
