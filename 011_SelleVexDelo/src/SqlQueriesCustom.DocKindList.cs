/*
 * Reads document kinds from the rubric classifier into DocKindModel objects. It uses SQL text when
 * Hatiko.ApiKind is EAPI and a GraphQL-style query otherwise. The parameterless overload reads all
 * node rubrics in one request. The name and identifier overload searches by name or rubric code,
 * pages through the WebApi results, and keeps only node rows.
 */
using SylaVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        [Obsolete("Untested query")]
        public static async Task<List<DocKindModel>> GetDocKindListAsync()
        {
            List<DocKindModel> result = new List<DocKindModel>();
            // The WebApi variant asks for the first 10000 rows in a single request, with no
            // paging.
            string query = Hatiko.ApiKind == DeloApiKind.EAPI
                ? "SELECT CLASSIF_NAME as classifName, RUBRIC_CODE as rubricCode, DELETED as deleted FROM RUBRIC_CL WHERE IS_NODE=1"
                : "{rubricClsPg(first:10000, filter:{isNode:{equal:{value:1}}}){items{classifName,rubricCode,deleted}}}";
            EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
            foreach (var row in rows)
            {
                result.Add(new DocKindModel(row.Columns["classifName"].Data, row.Columns["rubricCode"].Data,
                    row.Columns["deleted"].AsBool()));
            }

            return result;
        }

        public static async Task<DocKindModel[]> GetDocKindListAsync(string name, string identifier)
        {
            // An empty identifier becomes a single space; FillAllDocKindNodesAsync treats a blank
            // trimmed value as no code filter in the EAPI branch.
            List<DocKindModel> result = await FillAllDocKindNodesAsync(name, string.IsNullOrEmpty(identifier) ? " " : identifier);

            return result.ToArray();
        }

        private static async Task<List<DocKindModel>> FillAllDocKindNodesAsync(string name, string identifier)
        {
            List<DocKindModel> result = new List<DocKindModel>();
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                string rubricCodeFilter = string.Empty;
                if (identifier.Trim() != "")
                {
                    // The code condition is joined with OR, so a row matching either the name or
                    // the code is returned. The code is lowercased and its single quotes are
                    // doubled.
                    rubricCodeFilter = "OR RUBRIC_CODE LIKE '%" + identifier.ToLower().Replace("'", "''") + "%'";
                }

                // The name is lowercased, has its quotes doubled and is placed after the fixed
                // prefix inside the LIKE pattern.
                string query = "SELECT CLASSIF_NAME,RUBRIC_CODE,IS_NODE,ISN_NODE, ISN_HIGH_NODE, DELETED FROM RUBRIC_CL WHERE lower(CLASSIF_NAME) like '%СМДО_" + name.ToLower().Replace("'", "''") + "%' " + rubricCodeFilter;
                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query); // выбираем записи по заодинанной маске
                foreach (var row in rows)
                {
                    // Node filtering is done here on the returned rows, not in the query.
                    if (row.Columns["IS_NODE"].AsBool())
                    {
                        result.Add(new DocKindModel(row.Columns["CLASSIF_NAME"].Data, row.Columns["RUBRIC_CODE"].Data, row.Columns["DELETED"].AsBool()));
                    }
                }
            }
            else
            {
                // Pages of 500 are requested with after as "-1", "499", "999" and so on, and the
                // loop stops at the first empty page.
                int after = -1;
                while (true)
                {
                    // Here the name and code are matched with contains and no prefix; both values
                    // go through EscapeGraphQlString.
                    string query = "{rubricClsPg(after:\"" + after + "\"" + ",first: " + 500 + ",filter:{or:[{classifName:{contains:{value:\"" + EscapeGraphQlString(name) + "\"}}}{rubricCode:{contains:{value:\"" + EscapeGraphQlString(identifier) + "\"}}}]}){items{classifName,rubricCode,isNode,isnNode,isnHighNode,deleted}}}";
                    dynamic response = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                    after += 500;
                    if (response.data.rubricClsPg.items.Count == 0) break;
                    foreach (dynamic item in response.data.rubricClsPg.items)
                    {
                        if (Convert.ToBoolean(item.isNode))
                        {
                            result.Add(new DocKindModel(Convert.ToString(item.classifName), Convert.ToString(item.rubricCode), Convert.ToBoolean(item.deleted)));
                        }
                    }
                }
            }

            return result;
        }

        private static string EscapeGraphQlString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again. For example, a"b becomes a\"b, and null stays null.
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
