/*
 * Deserialization model for one incoming package in a paged listing: id, sender, recipient,
 * attachments, dates and a body. The body holds a code and message, an envelope with a header and
 * a document or acknowledgement, the abonent and package ids, and acknowledgement results. Date
 * strings are parsed into DateTime companions as they are set. IsOAIS classifies the package by
 * its envelope sender id.
 */
namespace SelleVex.FormatSmdo
{
    using System;
    using System.Collections.Generic;
    using GarbeVio;
    using Newtonsoft.Json;

    public sealed class IncomePackage
    {
        /// <summary>
        /// Has no JsonProperty and is just a settable string; nothing in this class copies the raw
        /// input into it.
        /// </summary>
        public string SourceJson { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
        public Abonent30 From { get; set; }
        public Abonent30 To { get; set; }
        public string HeaderId { get; set; }
        /// <summary>
        /// Reads the JSON key "Ack" into IsAck.
        /// </summary>
        [JsonProperty("Ack")]
        public bool IsAck { get; set; }
        public string ParentId { get; set; }
        public string ConfirmId { get; set; }
        public List<Attachment30> Attachments { get; set; }

        private string _dateIn;
        /// <summary>
        /// Stores the raw text and parses it with DateTime.TryParse. On failure DateInTs keeps its
        /// last value, which is DateTime.MinValue if nothing was ever parsed. DateSent works the
        /// same way.
        /// </summary>
        public string DateIn
        {
            get { return _dateIn; }
            set
            {
                _dateIn = value;
                DateTime inTs;
                if (DateTime.TryParse(_dateIn, out inTs)) DateInTs = inTs;
            }
        }
        public DateTime DateInTs { get; set; }
        
        private string _dateSent;
        public string DateSent
        {
            get { return _dateSent; }
            set
            {
                _dateSent = value;
                DateTime sentTs;
                if (DateTime.TryParse(_dateSent, out sentTs)) DateSentTs = sentTs;
            }
        }
        public DateTime DateSentTs { get; set; }
        public InPackageBody30Personal Body { get; set; }
    }

    public sealed class InPackageBody30Personal
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public InEnvelop30Personal Envelop { get; set; }

        [JsonProperty("abonentId")]
        public string AbonentId { get; set; }
        /// <summary>
        /// An array here, while InAcknowledgement30Personal keeps its results as a list.
        /// </summary>
        public InAckResult30[] AckResult { get; set; }

        [JsonProperty("packageId")]
        public string PackageId { get; set; }

        /// <summary>
        /// True when the envelope sender id starts with "AP" or "Orgoais" as tested by
        /// StartsWithIgnoreCase. A null envelope, header, sender or id returns false. For example,
        /// an id beginning "AP" gives true and one beginning "XY" gives false.
        /// </summary>
        public bool IsOAIS()
        {
            if (Envelop?.Header?.Sender?.Id != null)
                if (Envelop.Header.Sender.Id.StartsWithIgnoreCase("AP") ||
                    Envelop.Header.Sender.Id.StartsWithIgnoreCase("Orgoais")) return true;
            
            return false;
        }
    }

    public sealed class InEnvelop30Personal
    {
        public string Type { get; set; }
        public string Msg_Id { get; set; }
        public string DtStamp { get; set; }
        public string Subject { get; set; }
        public InEnvelopHeader30 Header { get; set; }
        public InEnvelopBody30Personal Body { get; set; }
    }

    public sealed class InEnvelopBody30Personal
    {
        public InDocument30 Document { get; set; }
        public InAcknowledgement30Personal Acknowledgement { get; set; }
        public InAddDocuments30 AddDocuments { get; set; }
        public InExpansion30 Expansion { get; set; }
    }

    public sealed class InAcknowledgement30Personal
    {
        public string Msg_id { get; set; }
        /// <summary>
        /// Read into the AckType enum here, whereas InAckAcknowledgement keeps Ack_type as a
        /// string.
        /// </summary>
        public AckType Ack_type { get; set; }
        public InRegNumber30 RegNumber { get; set; }
        public InIncNumber30 IncNumber { get; set; }
        public List<InAckResult30> AckResult { get; set; }
    }
}
