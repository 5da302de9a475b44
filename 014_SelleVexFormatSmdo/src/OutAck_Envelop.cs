/*
 * Builds the inner acknowledgement envelope: a UTC time stamp, a fixed type, the receipt id as
 * message id, a subject, a one-receiver header and an empty body whose parts are assigned later.
 */
using SelleVex.Enumerates;
using SelleVex.Extensions;

using Newtonsoft.Json;

using System;
namespace SelleVex.FormatSmdo
{
    public sealed class OutAck_Envelop
    {
        public OutAck_Envelop(DateTime creationDate, string receiptGuid, string subject, string senderName, string receiverCode, string receiverName)
        {
            // The creation date goes to UTC through the local time zone. It is then passed to the
            // GetString extension with the yyyy-MM-ddTHH:mm:ssZ pattern.
            DtStamp = TimeZone.CurrentTimeZone.ToUniversalTime(creationDate).GetString("yyyy-MM-ddTHH:mm:ssZ");
            Type = "SDIP-2.1.1";
            Msg_Id = receiptGuid;
            Subject = subject;
            Header = new OutAck_Header(senderName, receiverCode, receiverName);
            Body = new OutAck_Envelop_Body();
        }

        [JsonProperty("dtstamp")]
        public string DtStamp { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("msg_id")]
        public string Msg_Id { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("header")]
        public OutAck_Header Header { get; set; }

        [JsonProperty("body")]
        public OutAck_Envelop_Body Body { get; set; }
    }
}
