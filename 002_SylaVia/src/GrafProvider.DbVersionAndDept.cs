/*
 * Runs three IDeloProvider lookups against the GraphQL service: the database system version, a
 * department found by its due code, and the security note of a card. Each method builds its query
 * text, sends it through ExecuteScalarAsync or ExecuteDynamicAsync, and maps the result.
 */
using System;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        #region IDeloProvider

        public async Task<string> GetDeloDbVersionAsync()
        {
            return await this.ExecuteScalarAsync<string>("{deloOwners{sysVersion}}");
        }

        public async Task<Department_CL> GetDepartmentByDueAsync(string due)
        {
            // due is escaped for a JSON-style string literal, with null treated as empty.
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again. With first:1 only one match is read, and null is
            // returned when there is none.
            string query = "{departmentsPg(first:1,filter:{due:{equal:{value:\"" + (due ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}}}){items{isnNode isNode cardFlag isnHighNode due classifName weight}}}";
            dynamic json = await this.ExecuteDynamicAsync(query);
            dynamic items = json.data.departmentsPg;
            if (items.items == null || items.items.Count == 0)
                return null;
            dynamic jo = items.items[0];

            int isn = Convert.ToInt32(jo.isnNode);
            int? isnHighNode = EdConvert.ToInt_N(jo.isnHighNode);
            // The response's isNode value fills the constructor argument named isLocal.
            bool isLocal = Convert.ToBoolean(jo.isNode);
            string cardFlag = CustomConverter.ToString(jo.cardFlag);
            string classifName = CustomConverter.ToString(jo.classifName);
            int weight = Convert.ToInt32(jo.weight);

            // The model keeps the due that was passed in, not a due from the response, which the
            // query does not request.
            return new Department_CL(isn, due, isnHighNode, isLocal, cardFlag, classifName, weight);
        }

        public async Task<string> GetSecurityNoteAsync(int rcIsn)
        {
            string query = "{getDocRc(isnDoc:" + rcIsn + "){securityCl{note}}}";
            // A null result is turned into an empty string, so this method never returns null.
            return await this.ExecuteScalarAsync<string>(query) ?? string.Empty;
        }

        #endregion
    }
}
