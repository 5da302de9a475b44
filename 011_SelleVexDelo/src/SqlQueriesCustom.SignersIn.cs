/*
 * Returns the signer names recorded as correspondents of incoming documents. The query depends on
 * the provider's API kind: the EAPI kind gets one SQL query, and any other kind gets a paged
 * graph-style query. GetSignersInAsync wraps a single ISN in an array, calls GetSignersIn and
 * keeps only the names, in the order the rows arrive.
 */
using SylaVia;
using SelleVex.Delo.Models;
using SelleVex.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        /// <summary>
        /// Получить список подписантов (корреспондентов) по входящей РК
        /// </summary>
        public static async Task<List<string>> GetSignersInAsync(int rcIsn)
        {
            List<SignerModel> signers = await GetSignersIn(new[] { rcIsn });
            return signers.Select(x => x.SignerName).ToList();
        }

        [Obsolete("Untested query")]
        public static async Task<List<SignerModel>> GetSignersIn(int[] isns)
        {
            List<SignerModel> result = new List<SignerModel>();
            // For EAPI the ids are joined directly into the IN list, so [5,7] becomes "in (5,7)".
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                string query =
                    "SELECT ISN_DOC_INP as isn, CORRESP_SIGN as sign " +
                    "FROM REF_CORRESP " +
                    "WHERE ISN_DOC_INP in (" + string.Join(",", isns) + ")";
                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                foreach (var row in rows)
                {
                    int isn = Convert.ToInt32(row.Columns["isn"].Data);
                    string nam = Convert.ToString(row.Columns["sign"].Data);
                    // This branch skips null or empty signs; the paged branch below adds every
                    // item.
                    if (!string.IsNullOrEmpty(nam))
                        result.Add(new SignerModel(isn, nam.Trim()));
                }
                return result;
            }
            // Each id becomes a filter value, so [5,7] gives "{value:5},{value:7}".
            string[] isnArr =
                isns.Select(
                        x =>
                            "{value:" + x + "}")
                    .ToArray();
            string isnFilter = string.Join(",", isnArr);
            // The cursor starts at -1 and grows by the page size of 500, giving -1, 499, 998 and
            // so on.
            int after = -1;
            while (true)
            {
                string query =
                    "{refCorrespsPg(after:\"" + after + "\",first: " + 500 + ",filter:{isnDocInp:{in:[" + isnFilter + "]}})" +
                    "{items{isnDocInp,correspSign}}}";
                var res = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                after += 500;
                // The loop stops only when a page comes back with no items.
                if (res.data.refCorrespsPg.items.Count == 0) break;
                foreach (dynamic item in res.data.refCorrespsPg.items)
                {
                    int isn = Convert.ToInt32(item.isnDocInp);
                    string nam = Convert.ToString(item.correspSign);
                    result.Add(new SignerModel(isn, nam.Trim()));
                }
            }
            return result;
        }
    }
}
