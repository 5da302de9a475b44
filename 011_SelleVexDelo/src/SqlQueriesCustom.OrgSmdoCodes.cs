using SylaVia;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        [Obsolete("Untested query")]
        public static async Task<List<string>> GetOrganizationSmdoCodesAsync(int isnOrganiz)
        {
            List<string> result = new List<string>();

            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                query = $@"SELECT DUTY FROM CONTACT WHERE ISN_ORGANIZ={isnOrganiz} AND UPPER(LTRIM(RTRIM(SURNAME)))='СМДО' AND DELETED=0";
            else
                query = $@"{{contactsPg(first:1000, filter:{{and:{{isnOrganiz:{{equal:{{value:{isnOrganiz}}}}},deleted:{{equal:{{value:0}}}},surname:{{equal:{{value:""СМДО""}}}}}}}}){{items{{duty}}}}}}";

            EdDataRow[] orgRows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
            for (int j = 0; j < orgRows.Length; j++)
            {
                EdDataRow orgRow = orgRows[j];
                string duty = orgRow.Columns["duty"].Data;
                if (!string.IsNullOrEmpty(duty))
                    result.Add(duty);
            }
            return result;
        }

        [Obsolete("Untested query")]
        public static async Task<IsnOrgItem[]> GetOrganizationsSmdoCodesAsync(int[] orgIsns)
        {
            List<IsnOrgItem> result = new List<IsnOrgItem>();

            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                query = $@"SELECT ISN_ORGANIZ as isnOrganiz, DUTY FROM CONTACT WHERE ISN_ORGANIZ IN ({string.Join(", ", orgIsns)}) AND UPPER(LTRIM(RTRIM(SURNAME)))='СМДО' AND DELETED=0";
                
                DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    int orgIsn = Convert.ToInt32(row[0]);
                    string duty = Convert.ToString(row[1])?.Trim();
                    if (!string.IsNullOrEmpty(duty))
                        result.Add(new IsnOrgItem(orgIsn, duty));
                }
            }
            else
            {
                string[] isnsArr = orgIsns.Select(x => "{value:" + x + "}").ToArray();
                string isnsFilter = string.Join(",", isnsArr);

                const int batchSize = 500;
                int after = -1;
                do
                {
                    query = $@"{{contactsPg(after:""{after}"",first: {batchSize},filter:{{surname:{{equal:{{value:""СМДО""}}}},deleted:{{equal:{{value:0}}}},isnOrganiz:{{in:[{isnsFilter}]}}}}){{totalCount,items {{isnOrganiz duty}}}}}}";

                    dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);

                    after += batchSize;

                    if (dt.data.contactsPg.items.Count == 0)
                        break;

                    foreach (var item in dt.data.contactsPg.items)
                    {
                        int orgIsn = Convert.ToInt32(item.isnOrganiz);
                        string duty = Convert.ToString(item.duty)?.Trim();
                        if (!string.IsNullOrEmpty(duty))
                            result.Add(new IsnOrgItem(orgIsn, duty));
                    }
                }
                while (true);
            }
            return result.ToArray();
        }
    }
}
