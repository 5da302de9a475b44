/*
 * Link to a parent document: id number, last and parent message ids, parent organization, delivery
 * type enum and registration number.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InDocParent30
    {
        public string IdNumber { get; set; }
        public string Lastmsg_id { get; set; }
        public string Parmsg_id { get; set; }
        public DeliveryTypeKind Delivery_type { get; set; }
        public string Parorg_id { get; set; }
        public InRegNumber30 RegNumber { get; set; }
    }
}
