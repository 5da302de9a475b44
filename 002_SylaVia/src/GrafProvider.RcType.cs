/*
 * Queries a document's registration card and returns its kind as an RcType, throwing when the
 * query finds no card.
 */
using System;
using System.Threading.Tasks;
using BraroRa;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<RcType> GetRcTypeAsync(dynamic isn)
        {
            // The string form of isn is written straight into the query text as the isnDoc
            // argument.
            var rk = await ExecuteDynamicAsync("{getDocRc(isnDoc:" + isn + "){kindDoc}}");

            if (rk.data.getDocRc == null)
            {
                throw new Exception("РК не найдена");
            }

            // kindDoc is converted with Convert.ToInt32 before the enum cast, so a kind of 3
            // becomes RcType value 3.
            RcType result = (RcType) Convert.ToInt32(rk.data.getDocRc.kindDoc);
            return result;
        }
    }
}
