/*
 * Looks up a document's registration date and free number by its ISN, through SQL or a graph query
 * depending on Hatiko.ApiKind. It wraps them in an RcModelSimple, or returns null when no record
 * is found.
 */
using SylaVia;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelleVex.Parameters;
using SelleVex.jalneLio;
using SelleVex.Enumerates;
using SelleVex.Loggers;

using SelleVex.GeneralViewModels;
using GarbeVio;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom 
    {

        [Obsolete("Untested query")]
        public static async Task<RcModelSimple> GetRcByIsnAsync(int isn)
        {
            RcModelSimple result = null;

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                // Only the first returned row is used, and its columns are then read by upper-case
                // names.
                var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(String.Format("select doc_date, free_num from doc_rc where isn_doc={0}", isn));

                if (rows.Length > 0)
                {
                    var docDate = rows[0].Columns["DOC_DATE"].Data.TryGetDateTime();
                    result = new RcModelSimple(isn, rows[0].Columns["FREE_NUM"].Data, docDate);
                }
            }
            else
            {

                var list = await Hatiko.CurrentProvider.ExecuteDynamicAsync(String.Format("{{getDocRc(isnDoc:{0}){{docDate,freeNum}}}}", isn));

                // A null getDocRc means no document with that ISN, and result stays null.
                if (list.data.getDocRc != null)
                {
                    DateTime docDate = EdDateTimeExtensions.TryGetDateTime(list.data.getDocRc.docDate);
                    result = new RcModelSimple(isn, Convert.ToString(list.data.getDocRc.freeNum), docDate);
                }
            }
        
            // Null here tells the caller the ISN was not found.
            return result;

        }
    }
}
