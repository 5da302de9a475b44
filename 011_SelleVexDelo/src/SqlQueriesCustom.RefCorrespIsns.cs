/*
 * Finds input document ISNs (ISN_DOC_INP) from correspondent records that match a sender DUE, a
 * correspondent number and a date. It uses SQL or a graph query depending on Hatiko.ApiKind. For
 * MessageType.Document it stops at the first date-matching record with a non-empty signature and
 * returns at most one ISN. For other message types every date-matching record is returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using SylaVia;
using SelleVex.Enumerates;

#pragma warning disable

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        public static async Task<int[]> GetRefCorrespIsnsAsync(string senderDue, string corrNum, DateTime corrDate, MessageType messageType)
        {
            var result = new List<int>();
            // The month comes first in this string, and only the graph query uses it.
            var strCorrDate = corrDate.ToString("MM.dd.yyyy");

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                // The SQL filters by number and DUE only, doubling single quotes; the date is
                // checked in the loop.
                dynamic data = await Hatiko.CurrentProvider.ExecuteDynamicAsync(
                "select ISN_REF_CORRESP as isnRefCorresp, CORRESP_SIGN as correspSign, ISN_DOC_INP as isnDocInp, CORRESP_DATE as correspDate from REF_CORRESP where CORRESP_NUM = '" + corrNum?.Replace("'", "''") + "' and DUE_ORGANIZ='" + senderDue?.Replace("'", "''") + "'");

                // Only a DataTable result is read; any other result leaves the list empty.
                if (data is System.Data.DataTable dt)
                {
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        var date = System.Convert.ToString(row[3]);
                        // Only the calendar day is compared, so 10:00 on the same day passes. A
                        // date that fails to parse does not exclude the row.
                        if (DateTime.TryParse(date, out DateTime dateTime))
                            if (dateTime.Date != corrDate.Date)
                                continue;

                        int isn = System.Convert.ToInt32(row[2]);
                        // Here the first record with a signature ends the search.
                        if (messageType == MessageType.Document)
                        {
                            if (!string.IsNullOrEmpty(System.Convert.ToString(row[1])))
                            {
                                result.Add(isn);
                                break;
                            }
                        }
                        else
                        {
                            result.Add(isn);
                        }
                    }
                }
            }
            else
            {
                // The date is also part of this filter, and the loop still checks it the same way
                // as the SQL branch.
                var doc = await Hatiko.CurrentProvider.ExecuteDynamicAsync(
                "{refCorrespsPg(first:2000,filter:{and:{correspNum:{equal:{value:\"" + corrNum.FixForGrafSubquery()
                + "\"}},correspDate:{equal:{value:\"" + strCorrDate + "\"}},dueOrganiz:{equal:{value:\"" + senderDue?.FixForGrafSubquery() + "\"}}}}){items{isnRefCorresp correspSign isnDocInp correspDate}}}");

                foreach (var item in doc.data.refCorrespsPg.items)
                {
                    var date = System.Convert.ToString(item.correspDate);
                    if (DateTime.TryParse(date, out DateTime dateTime))
                        if (dateTime.Date != corrDate.Date)
                            continue;

                    var isn = System.Convert.ToInt32(item.isnDocInp);
                    if (messageType == MessageType.Document)
                    {
                        if (!string.IsNullOrEmpty(System.Convert.ToString(item.correspSign)))
                        {
                            result.Add(isn);
                            break;
                        }
                    }
                    else
                    {
                        result.Add(isn);
                    }

                }
            }

            // The array may hold duplicates if several records point to the same input document.
            return result.ToArray();
        }

    }
}
