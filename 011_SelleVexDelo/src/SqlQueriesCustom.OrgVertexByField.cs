/*
 * Fetches the first top-level organization record (ISN_HIGH_NODE = 0) that matches a filter from
 * the caller, using SQL or a graph query depending on Hatiko.ApiKind. The filter text is spliced
 * into the query unchanged, so its syntax must suit the active API. For EAPI it is a SQL
 * predicate; for the other kind it is a braced filter object. Either branch builds an OrganizModel
 * from the first returned row and returns it at once. Null comes back when nothing matches.
 */
using System;
using System.Threading.Tasks;
using SylaVia;
using System.Data;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        [Obsolete("Untested query")]
        static async Task<OrganizModel> GetOrganisationVertexByFieldAsync(string filter)
        {
            // EAPI takes SQL text; any other API kind takes the braced graph query text built in
            // the else branch.
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                string queryText = "SELECT ISN_NODE, DUE, ISN_HIGH_NODE, IS_NODE, CLASSIF_NAME, DELETED, " +
                             $"FULLNAME, INN, ADDRESS FROM ORGANIZ_CL WHERE ISN_HIGH_NODE = 0 AND {filter}";
                var dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(queryText);
                foreach (DataRow row in dt.Rows)
                {
                    int isnOrganiz = Convert.ToInt32(row["ISN_NODE"]);

                    // CLASSIF_NAME and FULLNAME are trimmed, while INN and ADDRESS are passed as
                    // read and ISN_HIGH_NODE goes in as the raw column object.
                    var organisation = new OrganizModel(Convert.ToString(row["DUE"]), isnOrganiz, row["ISN_HIGH_NODE"],
                        Convert.ToBoolean(row["IS_NODE"]), Convert.ToString(row["CLASSIF_NAME"]).Trim(),
                        Convert.ToBoolean(row["DELETED"]),
                        Convert.ToString(row["FULLNAME"]).Trim(), Convert.ToString(row["INN"]),
                        Convert.ToString(row["ADDRESS"]));
                    // Returning inside the loop means only the first row is used and any further
                    // matches are ignored.
                    return organisation;
                }
            }
            else
            {
                // The filter becomes the second element of the and:[...] array after the
                // isnHighNode = 0 condition, so it must be one complete braced filter object.
                string queryText =
                    @"{organizClsPg(first:1000,filter: {and:[{ isnHighNode: { equal: { value: 0} } }," + filter +
                    @"]}) {items {isnNode,due,isnHighNode,isNode,classifName,deleted,fullname,inn,address}}}";
                dynamic data = await Hatiko.CurrentProvider.ExecuteDynamicAsync(queryText);
                dynamic items = data.data.organizClsPg.items;
                foreach (dynamic item in items)
                {
                    int isnOrganiz = Convert.ToInt32(item.isnNode);
                    var organiz = new OrganizModel(Convert.ToString(item.due), isnOrganiz, item["isnHighNode"],
                        Convert.ToBoolean(item.isNode), Convert.ToString(item.classifName).Trim(),
                        Convert.ToBoolean(item.deleted), Convert.ToString(item.fullname).Trim(),
                        Convert.ToString(item.inn),
                        Convert.ToString(item.address));
                    return organiz;
                }
            }
            // Reached only when the query returned no rows.
            return null;
        }
    }
}
