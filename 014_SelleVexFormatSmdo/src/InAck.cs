/*
 * Deserialization model for an incoming acknowledgement package: sender, a list of recipients,
 * attachments and a body. The body's envelope carries a header and an acknowledgement with
 * registration numbers and a list of results. The two date strings are kept as received and are
 * parsed into DateTime companions each time they are set.
 */
namespace SelleVex.FormatSmdo
{
    using System;

    public sealed class InAck
    {
        public string Id { get; set; }
        public Abonent30 From { get; set; }
        /// <summary>
        /// A list here, unlike the single recipient in IncomePackage.
        /// </summary>
        public System.Collections.Generic.List<Abonent30> To { get; set; }
        public string HeaderId { get; set; }
        public bool Ack { get; set; }
        public string ParentId { get; set; }
        public string ConfirmId { get; set; }
        public string PackageId { get; set; }
        public System.Collections.Generic.List<Attachment30> Attachments { get; set; }

        private string _dateIn;
        /// <summary>
        /// Each assignment stores the raw text and parses it with DateTime.TryParse under the
        /// current culture. On failure DateInTs keeps its previous value, which is
        /// DateTime.MinValue if nothing was ever parsed.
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
        /// <summary>
        /// Has a public setter, so it can be assigned directly and then no longer match DateIn.
        /// </summary>
        public DateTime DateInTs { get; set; }

        private string _dateSent;
        /// <summary>
        /// Works like DateIn: unparseable text such as "abc" leaves DateSentTs unchanged.
        /// </summary>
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
        public InAckBody Body { get; set; }
    }

    public sealed class InAckBody
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public InAckEnvelop Envelop { get; set; }
    }

    public sealed class InAckEnvelop
    {
        public string Type { get; set; }
        public string Msg_Id { get; set; }
        public string DtStamp { get; set; }
        public string Subject { get; set; }
        public InEnvelopHeader30 Header { get; set; }
        public InAckEnvelopBody Body { get; set; }
    }

    public sealed class InAckEnvelopBody
    {
        public InDocument30 Document { get; set; }
        public InAckAcknowledgement Acknowledgement { get; set; }
        public InAddDocuments30 AddDocuments { get; set; }
        public InExpansion30 Expansion { get; set; }
    }

    public sealed class InAckAcknowledgement
    {
        public string Msg_id { get; set; }
        public string Ack_type { get; set; }
        public InRegNumber30 RegNumber { get; set; }
        public InIncNumber30 IncNumber { get; set; }
        public System.Collections.Generic.List<InAckResult30> AckResult { get; set; }
    }
}
