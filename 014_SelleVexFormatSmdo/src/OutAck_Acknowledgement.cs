/*
 * Builds the outgoing acknowledgement that is serialized to JSON through Newtonsoft attributes.
 * Fill_AboutDelivery sets the message id, receipt type, registration number and result in one
 * call. OutAck_RegNumber and OutAck_IncNumber each pair a number with a date string, kept exactly
 * as the caller passes it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace SelleVex.FormatSmdo
{
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// документ квит.(исходящее квит)
    /// </summary>
	public sealed class OutAck_Acknowledgement
    {
        [JsonProperty("msg_id")]
        public string Msg_id { get; set; }

        [JsonProperty("ack_type")]
        public Parameters.ReceiptType Ack_type { get; set; }

        [JsonProperty("regNumber")]
        public OutAck_RegNumber RegNumber { get; set; }

        [JsonProperty("incNumber")]
        public OutAck_IncNumber IncNumber { get; set; }

        [JsonProperty("ackResult")]
        public List<AckResult30> AckResult { get; set; }


        /// <summary>
        /// Leaves IncNumber untouched, so on a fresh object it serializes as "incNumber": null
        /// under Newtonsoft's default null handling.
        /// </summary>
        public void Fill_AboutDelivery(string msg_id, Parameters.ReceiptType ack_type
            , string regNumber, string regDate, int errorCode, string errorMessage)
        {
            this.Msg_id = msg_id;
            this.Ack_type = ack_type;
            // regDate is stored as given, with no parsing or reformatting, so the caller must
            // already supply the text in the required form.
            this.RegNumber = new OutAck_RegNumber(regNumber, regDate);
            // Replaces any earlier list, so after the call AckResult holds exactly one entry built
            // from errorCode and errorMessage.
            this.AckResult = new List<AckResult30>()
            {
                new AckResult30(errorCode, errorMessage),
            };
        }
    }

    public sealed class OutAck_IncNumber
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        // "yyyy-MM-ddTHH:mm:ssZ"
        [JsonProperty("regdate")]
        public string RegDate { get; set; }


        public OutAck_IncNumber(string incNumber, string incDate)
        {
            this.Value = incNumber;
            this.RegDate = incDate;
        }
    }

    public sealed class OutAck_RegNumber
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        // "yyyy-MM-ddTHH:mm:ssZ"
        [JsonProperty("regdate")]
        public string RegDate { get; set; }


        public OutAck_RegNumber(string regNumber, string  regDate)
        {
            this.Value = regNumber;
            this.RegDate = regDate;
        }
    }
}
