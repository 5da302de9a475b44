/*
 * Loads a card's flat fields with one query whose getDocRc is aliased as result, then copies them
 * into a DpFlatRc.
 */
using GarbeVio;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {

        #region sql

        public async Task<DpFlatRc> GetFlatRcSqlAsync(int rcIsn)
        {
            var req = "{result:getDocRc(isnDoc:" + rcIsn.ToString() + "){isnDoc,cardReg{due}kindDoc,freeNum,docDate,planDate,annotat,iscollective,anonim,docgroupCl{isnNode}factDate,note}}";

            dynamic resp = await ExecuteDynamicAsync(req);
            // A missing card returns null.
            if (resp.data.result == null) return null;
            dynamic data = resp.data.result;

            Convert.ToInt32(data.isnDoc);
            // The kind comes from kindDoc through Convert.ToInt32, which throws if the value is
            // not numeric.
            DpFlatRc res = new DpFlatRc(rcIsn, Convert.ToInt32(data.kindDoc));
            res.CardRegDue = Convert.ToString(data.cardReg.due);
            res.RegNumber = Convert.ToString(data.freeNum);
            // docDate goes through Convert.ToDateTime, while planDate and factDate go through
            // EdConvert.ToDateTime_N.
            res.RegDate = Convert.ToDateTime(data.docDate);
            res.PlanDate = EdConvert.ToDateTime_N(data.planDate);
            res.Contents = Convert.ToString(data.annotat);

            // Collective and anonymous flags are read only for non-Исходящий cards. A trimmed
            // value of "1" sets the flag, and any conversion error is swallowed, leaving the
            // default.
            if (res.Kind != RcType.Исходящий)
            {
                try
                {
                    string coll = Convert.ToString(data.iscollective)?.Trim();
                    res.IsCollective = coll == "1";
                }
                catch { }
                try
                {
                    string coll = Convert.ToString(data.anonim)?.Trim();
                    res.IsAnonim = coll == "1";
                }
                catch { }
            }
            Convert.ToInt32(data.docgroupCl.isnNode);
            res.FactDate = EdConvert.ToDateTime_N(data.factDate);
            res.Note = Convert.ToString(data.note);
            return res;
        }

        #endregion

    }
}
