/*
 * Read-only record tying a byte array to three integer identifiers. The array is kept by
 * reference, so its contents can still change.
 */
namespace SelleVex.GeneralViewModels
{
    public sealed class EdsViewModel
    {
        public EdsViewModel(int isn, int fileIsn, int kindIsn, byte[] data)
        {
            Isn = isn;
            FileIsn = fileIsn;
            KindIsn = kindIsn;
            Data = data;
        }

        public int Isn { get; }
        public int FileIsn { get; }
        public int KindIsn { get; }
        public byte[] Data { get; }
    }
}
