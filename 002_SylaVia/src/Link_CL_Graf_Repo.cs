/*
 * Loads link classifier records in pages of 500 through a query filtered on classifName, and
 * returns them as an array, each with its parent attached as its back link.
 */
using EdModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaVia
{
    public sealed class Link_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public Link_CL_Graf_Repo(IDeloProvider dp) : base(dp) { }
        public override async System.Threading.Tasks.Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            var result = new List<Link_CL>();
            // The "after" value sent goes -1, 499, 999, and so on.
            var skip = -1;
            while (true)
            {
                var select = "{linkClsPg(after:\"" + skip + "\",first:" + 500 + "," +
                    GetFilter(cso, false, "classifName") + "){items{isnLclassif classifName pareLinkCl{classifName isnLclassif}}}}";

                var dynamic = await _prov.ExecuteDynamicAsync(select);
                skip += 500;
                // Only an empty page ends the loop, so a short last page still costs one more
                // request.
                if (dynamic.data.linkClsPg.items.Count == 0) break;

                foreach (var row in dynamic.data.linkClsPg.items)
                {
                    var isn_lclassif = Convert.ToInt32(row.isnLclassif);
                    var name = Convert.ToString(row.classifName);
                    var newRow = new Link_CL(isn_lclassif, name);
                    // The parent's fields are passed as read, without the conversions used for the
                    // row itself.
                    newRow.BackLink = new Link_CL(row.pareLinkCl.isnLclassif, row.pareLinkCl.classifName);
                    result.Add(newRow);
                }
            }

            return result.ToArray();
        }
    }
}
