/*
 * Loads registration-card documents together with their send recipients for one delivery kind. It
 * runs a single query joining documents, send records and the organization classifier, then groups
 * the returned rows by document ISN. The first row of each group supplies the document fields, and
 * every row in the group becomes one address entry.
 */
using SylaVia;
using GarbeVio;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    /// <summary>
    /// enumeration of custom SQL queries
    /// </summary>
    public static partial class SqlQueriesCustom
    {
        [Obsolete("Untested query")]
        private static async Task<List<RcModel>> GetRCsSendForEapiAsync(CardModel[] cardList, int deliveryKindIsn)
        {
            var result = new List<RcModel>();

            // When ShowAllToSend is set the filter is empty, so send records that already have a
            // SEND_DATE are returned too; otherwise only unsent ones are.
            string dateSentFilter = AppCommandArgs.ShowAllToSend ? "" : " AND REF_SEND.SEND_DATE IS NULL ";

            // The card condition is built by joining ISNs with OR, e.g. cards 5 and 7 give
            // "(DOC_RC.ISN_CARD_REG=5 OR DOC_RC.ISN_CARD_REG=7)".
            string queryRcSend = "SELECT DOC_RC.ISN_DOC, DOC_RC.KIND_DOC, DOC_RC.DOC_DATE, DOC_RC.ISN_CARD_REG, DOC_RC.DUE_DOCGROUP, DOC_RC.FREE_NUM, " +
                "DOC_RC.ANNOTAT, DOC_RC.FILE_COUNT, " +
                "REF_SEND.ISN_REF_SEND, REF_SEND.ISN_REF_DOC, REF_SEND.SEND_PERSON," +
                "ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.CLASSIF_NAME " +
                "FROM DOC_RC JOIN REF_SEND   ON DOC_RC.ISN_DOC=REF_SEND.ISN_REF_DOC " +
                "JOIN ORGANIZ_CL ON REF_SEND.DUE_ORGANIZ=ORGANIZ_CL.DUE" +
                " WHERE (DOC_RC.KIND_DOC=1 OR DOC_RC.KIND_DOC=3) AND " +
                $"(DOC_RC.ISN_CARD_REG={string.Join(" OR DOC_RC.ISN_CARD_REG=", cardList.Select(x => x.Isn).ToList())}) AND " +
                $"REF_SEND.ISN_DELIVERY={deliveryKindIsn} {dateSentFilter} " +
                " ORDER BY DOC_RC.ISN_DOC";

            EdDataRow[] sourceRows = await Hatiko.CurrentProvider.ExecuteRowsAsync(queryRcSend);

            // Distinct keeps first-appearance order, so with the ORDER BY the result list follows
            // ascending document ISN.
            var rcIsns = sourceRows.Select(row => row.Columns["isn_doc"].Data.ToString()).Distinct().ToArray();

            for (int i = 0; i < rcIsns.Length; i++)
            {
                // Every row is rescanned for each document, so cost grows with documents times
                // rows.
                EdDataRow[] rowsPerRc = sourceRows.Where(row => row.Columns["isn_doc"].Data.ToString() == rcIsns[i]).ToArray();

                // First cannot fail here because each ISN came from at least one row.
                EdDataRow frc = rowsPerRc.First();
                int isn_doc_current = Convert.ToInt32(frc.Columns["isn_doc"].Data);

                string freeNumber = Convert.ToString(frc.Columns["FREE_NUM"].Data);

                DateTime docDate = frc.Columns["DOC_DATE"].Data.TryGetDateTime();

                int isn_card_reg = Convert.ToInt32(frc.Columns["ISN_CARD_REG"].Data);

                int kind_docum = Convert.ToInt32(frc.Columns["KIND_DOC"].Data);

                string annotat = Convert.ToString(frc.Columns["ANNOTAT"].Data);

                string DUE_DOCGROUP = Convert.ToString(frc.Columns["DUE_DOCGROUP"].Data);

                int file_count = Convert.ToInt32(frc.Columns["FILE_COUNT"].Data);

                // The card code comes from the input list; with no match, an empty string is
                // passed on.
                string regCardDue = cardList.FirstOrDefault(x => x.Isn == isn_card_reg)?.DCode;

                var rc = new RcModel(isn_doc_current, freeNumber, docDate,
                    kind_docum, annotat,
                    file_count, isn_card_reg,
                    regCardDue ?? "", DUE_DOCGROUP);
                result.Add(rc);

                // One address per joined row, so a document with three send records gets three
                // entries.
                rc.AddrList = new AddrModelSimple[rowsPerRc.Length];
                for (int j = 0; j < rowsPerRc.Length; j++)
                {
                    EdDataRow addr = rowsPerRc[j];
                    int isn_ref_send = Convert.ToInt32(addr.Columns["ISN_REF_SEND"].Data);
                    int isn_ref_doc = Convert.ToInt32(addr.Columns["ISN_REF_DOC"].Data);
                    int orgIsnNode = Convert.ToInt32(addr.Columns["ISN_NODE"].Data);
                    string orgClName = Convert.ToString(addr.Columns["CLASSIF_NAME"].Data);
                    string sendTo = Convert.ToString(addr.Columns["SEND_PERSON"].Data);

                    var addrModel = new AddrModelSimple(isn_ref_send, new OrganizModel(orgIsnNode, orgClName), isn_ref_doc, sendTo);
                    rc.AddrList[j] = addrModel;
                }
            }

            return result;
        }
    }
}
