/*
 * Holds the message body, which can carry a document, added documents, an acknowledgement and an
 * expansion object.
 */
using SelleVex.Parameters;

using Newtonsoft.Json;

using System;
namespace SelleVex.FormatSmdo
{
    public sealed class Body30
    {
        public Body30()
        {
        }

        /// <summary>
        /// Builds an acknowledgement-only body. Every argument passes straight to
        /// Acknowledgement30, and Document, AddDocuments and Expansion stay null.
        /// </summary>
        public Body30(string messageGuid, ReceiptType receiptType, short errorcode, string regNumber, DateTime? regdate, string ackResult, string incNumber, DateTime? incDate)
        {
            Acknowledgement = new Acknowledgement30(messageGuid, receiptType, errorcode, regNumber, regdate, ackResult, incNumber, incDate);
        }

        [JsonProperty("document")]
        public Document30 Document { get; set; }

        [JsonProperty("addDocuments")]
        public AddDocuments30 AddDocuments { get; set; }

        [JsonProperty("acknowledgement")]
        public Acknowledgement30 Acknowledgement { get; set; }

        /// <summary>
        /// Typed as object, so any serializable value, such as an Expansion30, can be assigned.
        /// </summary>
        [JsonProperty("expansion")]
        public object Expansion { get; set; }
    }
}
