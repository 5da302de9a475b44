/*
 * Builds a whole envelope in one constructor call. It stamps the time, then passes the sender and
 * receiver values to Header30 and the receipt values to Body30, so the body carries only an
 * acknowledgement.
 */
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.Parameters;

using Newtonsoft.Json;

using System;
namespace SelleVex.FormatSmdo
{
    public sealed class Envelop30
    {
        public Envelop30()
        {
        }

        public Envelop30(DateTime creationDate, string msg_id, string subject, string senderName, string receiverCode, string receiverName, string messageGuid, ReceiptType receiptType, short errorcode, string regNumber, DateTime? regdate, string ackResult, string incNumber, DateTime? incDate)
        {
            // The creation date is converted to UTC through the local time zone. It is then passed
            // to the GetString extension with the pattern yyyy-MM-ddTHH:mm:ssZ.
            dtstamp = TimeZone.CurrentTimeZone.ToUniversalTime(creationDate).GetString("yyyy-MM-ddTHH:mm:ssZ");
            this.msg_id = msg_id;
            this.subject = subject;
            Header = new Header30(senderName, receiverCode, receiverName);
            Body = new Body30(messageGuid, receiptType, errorcode, regNumber, regdate, ackResult, incNumber, incDate);
        }

        /// <summary>
        /// The lowercase scalars have no JsonProperty attribute, so their names as written are the
        /// JSON keys under default settings.
        /// </summary>
        public string dtstamp { get; set; }

        public string type { get; set; } = "SDIP-2.1.1";

        public string msg_id { get; set; }

        public string subject { get; set; }

        [JsonProperty("header")]
        public Header30 Header { get; set; }

        [JsonProperty("body")]
        public Body30 Body { get; set; }
    }
}
