/*
 * Immutable pair of an Isn number and its SmdoCode string.
 */
namespace SelleVex.Delo
{
    public sealed class IsnOrgItem
    {
        public IsnOrgItem(int isn, string smdoCode)
        {
            Isn = isn;
            SmdoCode = smdoCode;
        }

        public int Isn { get; }
        public string SmdoCode { get; }
    }
}
