/*
 * Acknowledgement block with lower-case msg_id and ack_type names and a single result instead of a
 * list.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class OutAcknowledgement30
    {
        public string msg_id { get; set; }
        public string ack_type { get; set; }
        public InRegNumber30 RegNumber { get; set; }
        public InIncNumber30 IncNumber { get; set; }
        public InAckResult30 AckResult { get; set; }
    }
}
