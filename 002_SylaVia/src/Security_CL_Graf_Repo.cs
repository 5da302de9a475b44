/*
 * Reads security classifiers through paged dynamic queries of 500 items, turning each item's
 * securlevel and grifName into a Security_CL. The selector options only feed the query filter, and
 * paging goes on until a page comes back empty, so all matches end up in one array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed class Security_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public Security_CL_Graf_Repo(IDeloProvider dp) : base(dp) { }

        public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            List<Security_CL> result = new List<Security_CL>();
            // The cursor is sent as a quoted string and grows by 500 after each request, giving
            // -1, 499, 999 and so on.
            int after = -1;
            while (true)
            {
                string sQuery = "{" + "securityClsPg(" +
                            "after:\"" + after + "\"," +
                            "first: " + 500 + "," +
                            GetFilter(cso, false, "grifName") +
                            ")" +
                            "{items{securlevel grifName}}" +
                            "}";
                //выполнение запроса
                var data = await _prov.ExecuteDynamicAsync(sQuery);
                after = after + 500;
                // Only an empty page ends the loop, so a short last page still costs one more
                // request.
                if (data.data.securityClsPg.items.Count == 0) break;
                foreach (var x in data.data.securityClsPg.items)
                {
                    // The level is converted to int and the name cast to string, as Security_CL
                    // needs.
                    int id = Convert.ToInt32(x.securlevel); string name = (string)x.grifName;
                    result.Add(new Security_CL(id, name));
                }
            }
            IClassif[] classifs = result.ToArray();
            return classifs;
        }
    }
}
