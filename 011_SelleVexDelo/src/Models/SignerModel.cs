/*
 * Pairs an integer identifier with a signer name, both set by the constructor and writable
 * afterwards.
 */
namespace SelleVex.Delo.Models
{
    public class SignerModel
    {
        public SignerModel(int rcIsn, string signerName)
        {
            RcIsn = rcIsn;
            SignerName = signerName;
        }

        public int RcIsn { get; set; }
        public string SignerName { get; set; }
    }
}
