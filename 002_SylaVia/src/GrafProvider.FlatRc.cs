/*
 * Loads a short document card from a GraphQL-style service in two requests. The first reads the
 * document's group descriptors to learn which of four additional-property names apply, and the
 * second fetches the card fields together with those properties. The answer is mapped into a
 * DpFlatRc, and each readable property value is copied into AddProps.
 */
using GarbeVio;
using EdModels;
using LinqKit;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Загружает краткие сведения о документе с графа
        /// </summary>
        /// <param name="rcIsn">id документа</param>
        public async Task<DpFlatRc> GetFlatRcAsync(int rcIsn, bool fillAddProps = false)
        {
            // The doubled braces become single braces in the interpolated string, so this query
            // asks only for the gqlApiName of each group descriptor.
            string q = $"getDocRc(isnDoc:{rcIsn}){{docgroupCl{{arDocgroups{{arDescript{{gqlApiName}}}}}}}}";

            var ret0 = await ExecuteDynamicAsync($"{{{q}}}");
            // A document that is not found ends the method here with null, before the second
            // request.
            if (ret0.data.getDocRc == null) return null;

            List<string> arList = new List<string>();

            foreach (var d in ret0.data.getDocRc.docgroupCl.arDocgroups)
            {
                string qname = Convert.ToString(d.arDescript.gqlApiName).Trim();

                if (qname.EqualsIgnoreCase(ED_ARS.AR_SMDO_SDP_GRAF) || qname.EqualsIgnoreCase("soappealstatusipo")
                    || qname.EqualsIgnoreCase("sooperation") || qname.EqualsIgnoreCase("soappealstatushistory"))
                {
                    // Only the first letter is lowercased, e.g. "SoOperation" becomes
                    // "soOperation". The same name is used as the field in the query and as the
                    // key read back later.
                    arList.Add(qname.Substring(0, 1).ToLower() + qname.Substring(1));
                }
            }

            string addProps = string.Empty;

            if (arList.Any())
            {
                // This is added only when at least one name matched. For example, names a and b
                // give " ,arRcValue{a,b} ".
                addProps = $" ,arRcValue{{{string.Join(",", arList)}}} ";
            }

            var ret = await ExecuteDynamicAsync($"{{getDocRc(isnDoc:{rcIsn}){{isnDoc,kindDoc,cardReg{{due}},freeNum,docDate,planDate,annotat,note,iscollective,anonim " + addProps + "}}");
            var cl = ret.data.getDocRc;

            int isnDoc = Convert.ToInt32(cl.isnDoc);
            int kindDoc = Convert.ToInt32(cl.kindDoc);
            DpFlatRc rc = new DpFlatRc(isnDoc, kindDoc);
            rc.CardRegDue = Convert.ToString(cl.cardReg.due);
            rc.RegNumber = Convert.ToString(cl.freeNum);
            rc.RegDate = Convert.ToDateTime(cl.docDate);
            rc.PlanDate = EdConvert.ToDateTime_N(cl.planDate);
            rc.Contents = Convert.ToString(cl.annotat);
            rc.Note = Convert.ToString(cl.note);

            // The collective and anonymous flags are read only for kinds other than Исходящий. A
            // value that cannot be converted leaves the default.
            if (rc.Kind != RcType.Исходящий)
            {
                try
                {
                    if (cl.iscollective != null)
                    {
                        rc.IsCollective = Convert.ToBoolean(cl.iscollective);
                    }
                }
                catch { }

                try
                {
                    if (cl.anonim != null)
                    {
                        rc.IsAnonim = Convert.ToBoolean(cl.anonim);
                    }
                }
                catch { }
            }

            if (arList.Any())
            {
                // A missing or unconvertible value throws and is skipped, so AddProps gets only
                // the values that could be read.
                JObject jObj = new JObject(cl.arRcValue);

                foreach (string qname in arList)
                {
                    try
                    {
                        string val = jObj[qname].Value<string>();
                        rc.AddProps.Add(qname, val);
                    }
                    catch { }
                }
            }

            return rc;
        }
    }
}
