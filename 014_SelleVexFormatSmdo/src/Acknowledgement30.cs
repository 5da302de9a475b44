/*
 * Builds the acknowledgement part of a message body from flat receipt values: the message id, the
 * receipt type, a registration number, an optional incoming number and a single result entry.
 */
using SelleVex.Extensions;
using SelleVex.Parameters;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class Acknowledgement30
    {
        public Acknowledgement30()
        {
        }

        public Acknowledgement30(string messageGuid, ReceiptType receiptType, short errorcode, string regNumber, DateTime? regdate, string ackResult, string incNumber, DateTime? incDate)
        {
            Msg_id = messageGuid;
            Ack_type = receiptType;
            RegNumber = new RegNumber30(regNumber, regdate, true);
            // An empty or null incoming number leaves IncNumber null. Otherwise, a missing incDate
            // makes IncNumber30 stamp the current local date instead.
            if (!string.IsNullOrEmpty(incNumber))
            {
                if (!incDate.HasValue)
                {
                    IncNumber = new IncNumber30(incNumber);
                }
                else
                {
                    IncNumber = new IncNumber30(incNumber, incDate.Value);
                }
            }
            // The result list always starts with exactly one entry, which pairs errorcode with the
            // ackResult text; the short code widens to int.
            AckResult = new List<AckResult30>();
            AckResult.Add(new AckResult30(errorcode, ackResult));
        }

        [JsonProperty("msg_id")]
        public string Msg_id { get; set; }

        [JsonProperty("ack_type")]
        public ReceiptType Ack_type { get; set; }

        [JsonProperty("regNumber")]
        public RegNumber30 RegNumber { get; set; }

        [JsonProperty("incNumber")]
        public IncNumber30 IncNumber { get; set; }

        [JsonProperty("ackResult")]
        public List<AckResult30> AckResult { get; set; }
    }
}
