/*
 * Builds lookups for user document-group rights and organisation vertices, writing each query
 * either as SQL when Hatiko.ApiKind is EAPI or otherwise as a filter-based query string. The two
 * rights methods send their query through Hatiko.CurrentProvider and map each returned row into a
 * CardDocGroupRightsModel. The two organisation methods only build an escaped filter and pass it
 * to GetOrganisationVertexByFieldAsync.
 */
using System.Linq;
using System.Threading.Tasks;
using SylaVia;
using GarbeVio;
using SelleVex.Delo.Models;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        [System.Obsolete("Untested query")]
        public static async Task<CardDocGroupRightsModel[]> GetCardRightsFromUserRightsAsync(int userIsn, int funcNum)
        {
            // The SQL branch puts userIsn and funcNum straight into the text as integers, and the
            // other branch asks for at most 5000 items (first:5000).
            string q = Hatiko.ApiKind == DeloApiKind.EAPI
                ? string.Format("select DUE_CARD as dueCard, due, allowed from USER_CARD_DOCGROUP where ISN_LCLASSIF = {0} and FUNC_NUM = {1}", userIsn, funcNum)
                : @"{userCardDocgroupsPg(first:5000,filter:{and:{isnLclassif:{equal:{value:" + userIsn + "}},funcNum:{equal:{value:" + funcNum + "}}}}){items{dueCard due allowed}}}";
            var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(q);

            // The result is one model per row, in row order, so an empty row set gives an empty
            // array.
            var result = new CardDocGroupRightsModel[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                string due = row.Columns["DUE"].Data;
                string cardDue = row.Columns["dueCard"].Data;
                bool allowed = row.Columns["allowed"].AsBool();
                result[i] = new CardDocGroupRightsModel(due, cardDue, allowed);
            }

            return result;
        }

        [System.Obsolete("Untested query")]
        public static async Task<CardDocGroupRightsModel[]> GetBlockedDocGroupAsync(int userIsn)
        {
            string q = Hatiko.ApiKind == DeloApiKind.EAPI
                ? string.Format("SELECT DUE,ALLOWED FROM USER_DOCGROUP_ACCESS where ISN_LCLASSIF= {0}", userIsn)
                : @"{userDocgroupAccessesPg(first:5000,filter:{isnLclassif:{equal:{value:" + userIsn + "}}}){items{due allowed}}}";

            var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(q);
            var result = new CardDocGroupRightsModel[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                // Group access rows carry no card code, so cardDue is passed as an empty string.
                result[i] = new CardDocGroupRightsModel(row.Columns["due"].Data, "", row.Columns["allowed"].AsBool());
            }

            return result;
        }

        public static async Task<OrganizModel> GetOrganisationVertexByNameAsync(string name)
        {
            // A null name is treated as empty; SQL doubles single quotes, while the other form
            // escapes backslashes before quotes so the added escapes aren't doubled, e.g. a"b
            // becomes a\"b.
            var filter = Hatiko.ApiKind == DeloApiKind.EAPI
                ? "CLASSIF_NAME = '" + (name ?? "").Replace("'", "''") + "'"
                : @"{classifName: {equal: {value: """ + (name ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + @"""}}}";

            return await GetOrganisationVertexByFieldAsync(filter);
        }

        public static async Task<OrganizModel> GetOrganisationVertexByCodeAsync(string code)
        {
            // Same escaping as the name lookup, but matched against the due field.
            var filter = Hatiko.ApiKind == DeloApiKind.EAPI
                ? "due = '" + (code ?? "").Replace("'", "''") + "'"
                : @"{due: {equal: {value: """ + (code ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + @"""}}}";

            return await GetOrganisationVertexByFieldAsync(filter);
        }
    }
}
