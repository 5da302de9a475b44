/*
 * Builds existence checks, message-type lookups and recipient lookups as query text, runs them
 * through Hatiko.CurrentProvider and turns the results into plain values. Each public method
 * branches on Hatiko.ApiKind. For DeloApiKind.EAPI it writes SQL against tables such as REF_SEND
 * and DOC_RC; for any other kind it writes a brace-delimited query with paged filters over the
 * same data. String inputs go through EscapeSql or EscapeGraphQl before they are spliced into the
 * text. The methods share no state beyond the provider and the API kind they read.
 */
using SylaVia;
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        /// <summary>
        /// Check if delivery kind exists
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<bool> IsDeliveryKindExistsAsync(int isn)
        {
            // The isn is an int, so it is formatted straight into either query without escaping.
            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI) {
                query = string.Format(@"SELECT ISN_LCLASSIF FROM DELIVERY_CL WHERE ISN_LCLASSIF={0}", isn);
            } else {
                query = "{getDeliveryCl(isnLclassif: " + isn + ") {isnLclassif}}";
            }
            // Existence is judged only from the scalar result: a null or empty string means not
            // found, and any other value means found.
            var result = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(query);
            return !string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Check if organization exists
        /// </summary>
        [Obsolete("Untested")]
        public static async Task<bool> IsOrganizationExistsAsync(string due)
        {
            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI) {
                // A row matches only if DUE equals the escaped value and IS_NODE is 0.
                query = @"SELECT DUE FROM ORGANIZ_CL WHERE DUE='" + EscapeSql(due) + "' AND IS_NODE=0";
            } else {
                // The graph form uses the same two conditions and returns at most 1000 items, of
                // which only the scalar result is used.
                query = "{organizClsPg(first:1000,filter:{and:{isNode:{equal:{value:0}}due:{equal:{value:\"" + EscapeGraphQl(due) + "\"}}}}){items{due}}}";
            }
            var result = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(query);
            return !string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Returns one entry per input isn. Each starts as Document and becomes DocumentAnswer when
        /// its SMDO_DOCPARENT value is non-empty. A duplicate isn in the input makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<Dictionary<int, MessageType>> DetermineMessageTypeOaisAsync(bool findSmdoDocParent, int[] isns)
        {
            var result = new Dictionary<int, MessageType>();
            foreach (var isn in isns) {
                result.Add(isn, MessageType.Document);
            }
            if (Hatiko.ApiKind == DeloApiKind.EAPI) {
                // The SQL reads the column named by ArNames.SMDO_DOCPARENT for every requested isn
                // in one round trip.
                var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(@"SELECT ISN_RC, " + ArNames.SMDO_DOCPARENT + @" FROM AR_RC_VALUE " +
                    "WHERE ISN_RC in (" + string.Join(",", isns) + ")");
                foreach (var row in rows) {
                    int isn = Convert.ToInt32(row.Columns[0].Data);
                    // Column 1 holds that parent value; a row whose value is null or empty leaves
                    // the default Document.
                    if (!string.IsNullOrEmpty(row.Columns[1].Data)) {
                        result[isn] = MessageType.DocumentAnswer;
                    }
                }
            } else {
                // For isns [5, 7] this yields "{value:5}" and "{value:7}", joined below into
                // "{value:5},{value:7}".
                string[] isnsArr = isns.Select(x => "{value:" + x + "}").ToArray();
                string isnsFilter = string.Join(",", isnsArr);
                // The page size is isns.Length + 1, for example first:3 for two isns, which leaves
                // room for every requested document in one page.
                dynamic docsPg = await Hatiko.CurrentProvider.ExecuteDynamicAsync(@"{docRcsPg(first:" + (isns.Length + 1) + ",filter:" +
                    "{isnDoc:{in:[" + isnsFilter + "]}}){items{isnDoc,arRcValue{smdoDocparent}}}}");
                foreach (dynamic doc in docsPg.data.docRcsPg.items) {
                    int isn = Convert.ToInt32(doc.isnDoc);
                    // A missing or empty smdoDocparent leaves the entry as Document.
                    string addPropValue = Convert.ToString(doc.arRcValue.smdoDocparent);
                    if (!string.IsNullOrEmpty(addPropValue)) {
                        result[isn] = MessageType.DocumentAnswer;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads recipient records by ISN_REF_SEND. EAPI uses one query; other kinds make one
        /// provider call per id.
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<List<AddrModel>> GetAddrListAsync(params int[] isnRefSendList)
        {
            var result = new List<AddrModel>();
            if (Hatiko.ApiKind == DeloApiKind.EAPI) {
                // For ids [3, 4] the WHERE clause becomes "ISN_REF_SEND=3 OR ISN_REF_SEND=4".
                string query = "SELECT ISN_REF_SEND, ISN_REF_DOC, SEND_PERSON, ISN_DELIVERY, SEND_DATE, ISN_CONTACT, NOTE, " +
                    "REG_N, REG_DATE FROM REF_SEND WHERE ISN_REF_SEND=" + String.Join(@" OR ISN_REF_SEND=", isnRefSendList);
                try {
                    dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                    // A null result leaves the empty list from above, so the method returns no
                    // records instead of failing.
                    if (dt != null) {
                        result = new List<AddrModel>(dt.Rows.Count);
                        foreach (DataRow row in dt.Rows) {
                            // Only the two ids are converted to int; the other columns are passed
                            // to AddrModel as raw row values.
                            AddrModel adr = new AddrModel(
                                Convert.ToInt32(row["ISN_REF_SEND"]),
                                Convert.ToInt32(row["ISN_REF_DOC"]),
                                row["SEND_PERSON"],
                                row["ISN_DELIVERY"],
                                row["SEND_DATE"],
                                row["ISN_CONTACT"],
                                row["NOTE"],
                                row["REG_N"],
                                row["REG_DATE"]
                            );
                            result.Add(adr);
                        }
                    }
                } catch (Exception ex) {
                    // The message is logged and then rethrown with "throw;", which keeps the
                    // original stack trace.
                    TraceLogger.Instance.Write("GetAddrList.Exception: " + ex.Message, nameof(GetAddrListAsync));
                    throw;
                }
            } else {
                result = new List<AddrModel>();
                foreach (int isn in isnRefSendList) {
                    // Lookups run one after another in input order; the first missing record
                    // throws, so no partial list is returned.
                    AddrModel adm = await Hatiko.CurrentProvider.GetRefSendByIsnAsync(isn);
                    if (adm == null) {
                        throw new Exception("Адресат РК не найден в БД СЭД или РК недоступна.");
                    }
                    result.Add(adm);
                }
            }
            return result;
        }

        /// <summary>
        /// Finds recipient ids whose document's FREE_NUM_SEARCH equals the upper-cased regNumber
        /// and whose NOTE contains messageGuid. When addresseeOrg is given, it also requires a
        /// non-deleted contact with surname "СМДО" and a matching DUTY. A null regNumber throws on
        /// ToUpper.
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<int[]> GetAddrIsnListAsync(string regNumber, string messageGuid, string addresseeOrg = null)
        {
            var result = new List<int>();
            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI) {
                if (addresseeOrg is null) {
                    query = @"SELECT ISN_REF_SEND FROM REF_SEND JOIN DOC_RC ON REF_SEND.ISN_REF_DOC=DOC_RC.ISN_DOC " +
                        $"WHERE DOC_RC.FREE_NUM_SEARCH='{EscapeSql(regNumber.ToUpper())}' AND REF_SEND.NOTE LIKE '%{EscapeSql(messageGuid)}%'";
                } else {
                    // DISTINCT is needed because the CONTACT join can return the same recipient
                    // once per matching contact.
                    query = @"SELECT DISTINCT ISN_REF_SEND FROM REF_SEND JOIN DOC_RC ON REF_SEND.ISN_REF_DOC=DOC_RC.ISN_DOC " +
                        "JOIN ORGANIZ_CL ON REF_SEND.DUE_ORGANIZ=ORGANIZ_CL.DUE " +
                        "JOIN CONTACT ON ORGANIZ_CL.ISN_NODE=CONTACT.ISN_ORGANIZ " +
                        $"WHERE DOC_RC.FREE_NUM_SEARCH='{EscapeSql(regNumber.ToUpper())}' AND REF_SEND.NOTE LIKE '%{EscapeSql(messageGuid)}%' " +
                        @"AND CONTACT.DELETED=0 AND UPPER(LTRIM(RTRIM(CONTACT.SURNAME)))='СМДО' " +
                        $"AND UPPER(LTRIM(RTRIM(CONTACT.DUTY)))='{EscapeSql(addresseeOrg.ToUpper())}'";
                }
                var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                foreach (EdDataRow row in rows) {
                    result.Add(Convert.ToInt32(row.Columns["ISN_REF_SEND"].Data));
                }
            } else {
                if (addresseeOrg is null) {
                    // The graph form caps results at 2000 and puts each condition in its own
                    // element of the "and" list.
                    query = "{refSendsPg(first:" + 2000 + ",filter:{and:[" +
                        "{note:{contains:{value:\"" + EscapeGraphQl(messageGuid) + "\"}}}" +
                        "{docRc:{matches:{freeNumSearch:{equal:{value:\"" + EscapeGraphQl(regNumber.ToUpper()) + "\"}}}}}" +
                        "]}){items{isnRefSend}}}";
                } else {
                    // Here each contact condition is a separate matches clause.
                    query = "{refSendsPg(first:" + 2000 + ",filter:{and:[" +
                        "{note:{contains:{value:\"" + EscapeGraphQl(messageGuid) + "\"}}}" +
                        "{docRc:{matches:{freeNumSearch:{equal:{value:\"" + regNumber.FixForGrafSubquery().ToUpper() + "\"}}}}}" +
                        "{contact:{matches:{deleted:{equal:{value:0}}}}}" +
                        "{contact:{matches:{surname:{equal:{value:\"СМДО\"}}}}}" +
                        "{contact:{matches:{duty:{equal:{value:\"" + EscapeGraphQl(addresseeOrg) + "\"}}}}}" +
                        "]}){items{isnRefSend}}}";
                }
                var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                foreach (var row in rows) {
                    result.Add(Convert.ToInt32(row.Columns[0].Data));
                }
            }
            // Distinct removes ids repeated across rows before the array is returned.
            return result.Distinct().ToArray();
        }

        /// <summary>
        /// Doubles single quotes, so O'Neil becomes O''Neil; a null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private static string EscapeGraphQl(string value)
        {
            // Backslashes are escaped first so the backslashes added by the later replacements are
            // not doubled again; a"b becomes a\"b.
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"")
                .Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }
    }
}
