/*
 * Variable-set block: numeric docType, real sender name, real registration number, unp and email.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InVarset30
    {
        public int docType { get; set; }
        public string realSenderName { get; set; }
        public InRealRegNumber30 realRegNumber { get; set; }
        public string unp { get; set; }
        public string email { get; set; }
    }
}
