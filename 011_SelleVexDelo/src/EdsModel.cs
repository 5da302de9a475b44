/*
 * Mutable record of one signature attached to a file: signer, owner, signing time, content, hash
 * and kind number.
 */
namespace SelleVex.Delo
{
    public sealed class EdsModel
    {
        public int Isn { get; set; }
        public string Signer { get; set; }
        public string OwnerFullName { get; set; }
        public string SignTime { get; set; }
        public string Content { get; set; }
        public string Hash { get; set; }
        public int KindIsn { get; set; }
    }
}
