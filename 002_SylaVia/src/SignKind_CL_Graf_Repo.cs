/*
 * Loads every signature-kind classifier through paged signKindClsPg queries filtered on
 * classifName. Each page of up to 500 items becomes SignKind_CL objects carrying isnLclassif,
 * classifName and signText, and the combined list is returned as an array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace SylaVia
{
    /// <summary>
    /// Вид подписи CL
    ///   classifName
    ///   isnLclassif
    /// </summary>
    public sealed class SignKind_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        #region Constructors

        public SignKind_CL_Graf_Repo(IDeloProvider dp) :
            base(dp)
        {
        }




        #endregion




        #region ClGraf










        public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            var items = new List<SignKind_CL>();

            // The cursor starts at -1, so the first query sends after "-1", the second "499", the
            // third "999".
            int after = -1;

            while (true)
            {
                string s = "{" + "signKindClsPg" + "(" +
                    "after:" + "\"" + after.ToString() + "\"" + "," +
                    "first: " + 500.ToString() + "," +
                    GetFilter(cso, false, "classifName") + ")" +
                    "{" +
                    "items" +
                    "{" + "isnLclassif classifName signText" +
                    "}" +
                "}" +
                "}";

                var dynRoot = await _prov.ExecuteDynamicAsync(s);

                // The cursor advances by the page size before the empty check, so it always
                // matches the next request.
                after += 500;

                // Only an empty page ends the loop, so a full final page costs one extra request.
                if (dynRoot.data.signKindClsPg.items.Count == 0)
                    break;

                foreach (var curr in dynRoot.data.signKindClsPg.items)
                {
                    int isnLclassif = Convert.ToInt32(curr.isnLclassif);
                    string classifName = (string)curr.classifName;
                    var signKind = new SignKind_CL(isnLclassif, classifName);
                    // signText is set after construction because the constructor takes only the
                    // key and name.
                    signKind.SignText = (string)curr.signText;
                    items.Add(signKind);
                }
            }

            return items.ToArray();
        }







        #endregion


    }
}
