/*
 * Envelope body that may carry a document, an OutAcknowledgement30 acknowledgement, additional
 * documents and an expansion block.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InEnvelopBody30
    {
        public InDocument30 Document { get; set; }
        public OutAcknowledgement30 Acknowledgement { get; set; }
        public InAddDocuments30 AddDocuments { get; set; }
        public InExpansion30 Expansion { get; set; }
    }
}
