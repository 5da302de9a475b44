using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SylaVia;


namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        public static async Task<HashSet<string>> GetContactDutyListAsync()
        {
            var result = new HashSet<string>();
            string query;

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                // DUTY может отсутствовать — это не критичный реквизит
                query = "SELECT DUTY FROM CONTACT WHERE ORDERNUM > 0 group by DUTY order by DUTY";
                DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);

                foreach (DataRow row in dt.Rows)
                {
                    string duty = Convert.ToString(row[0]);
                    if (!string.IsNullOrEmpty(duty))
                        result.Add(duty.Trim().ToUpper());
                }
            }
            else // WebApi
            {
                const int pgSize = 500;      // сколько записей запрашивать на страницу, чтобы избежать Request entity too large
                int after = -1;

                while (true)
                {
                    query = $"{{contactsPg(after:\"{after}\",first: {pgSize},filter:{{and:[{{ordernum:{{greater:{{value:0}}}}}},{{duty:{{isNullOrEmpty:false}}}}]}}){{totalCount,items{{duty}}}}}}";

                    dynamic res = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                    after += pgSize;

                    if (res.data.contactsPg.items.Count == 0)
                        break;

                    foreach (var item in res.data.contactsPg.items)
                    {
                        string duty = Convert.ToString(item.duty);
                        if (!string.IsNullOrEmpty(duty))
                            result.Add(duty.Trim().ToUpper());
                    }
                }
            }

            return result;
        }
    }
}
