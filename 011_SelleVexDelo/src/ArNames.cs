/*
 * Finds the name of the SMDO_DOCPARENT attribute. The EAPI provider uses a fixed name; other
 * providers look it up through a GraphQL query, which must run after login and before the property
 * is read.
 */
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    public static class ArNames
    {
        private static string _doc_parent_graf;

        public static async Task FindSmdoDocParentInGraf()
        {
            string tmpApi = null;

            try
            {
                tmpApi = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>("{arDocgroupsPg(filter:{or:["
                    + "{arDescript:{matches:{gqlApiName:{endsWith:{value:\"smdodocparent\"}}}}},"
                    + "{arDescript:{matches:{gqlApiName:{endsWith:{value:\"smdo_docparent\"}}}}}"
                    + "]}){items{arDescript{gqlApiName}}}}");
            }
            catch 
            { }

            // A failed query is swallowed and leaves this empty, so SMDO_DOCPARENT reads as empty
            // and Hatiko then clears HasSmdoDocPar.
            _doc_parent_graf = string.Empty;
            if (!string.IsNullOrEmpty(tmpApi))
            {
                // Lower-cases only the first letter, so "SmdoDocparent" becomes "smdoDocparent";
                // it is also stored in AR_SMDO_SDP_GRAF for other code.
                _doc_parent_graf = char.ToLower(tmpApi[0]) + tmpApi.Substring(1);
                SylaVia.ED_ARS.AR_SMDO_SDP_GRAF = _doc_parent_graf;
            }
        }

        /// <summary>
        /// Before FindSmdoDocParentInGraf has run, a non-EAPI provider gets null here.
        /// </summary>
        public static string SMDO_DOCPARENT
        {
            // Для СЭД ДЕЛО
            get { return Hatiko.ApiKind == SylaVia.DeloApiKind.EAPI ? "smdo_docparent" : _doc_parent_graf; }
        }
    }
}
