/*
 * Loads region classifier entries through the provider in pages of 500, turning each returned item
 * into a Region_CL and returning them all as one array once a request comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed class Region_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public Region_CL_Graf_Repo(IDeloProvider prov) : base(prov) { }


        public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            var lst = new List<Region_CL>();
            // The after cursor starts at -1 and grows by 500 per request, so requests send -1,
            // 499, 999 and so on.
            int i = -1;
            while (true)
            {
                var field = "{regionClsPg(after:\"" + i.ToString() + "\",first: " + 500.ToString() + "," + GetFilter(cso, true, "classifName") + ")" +
                    "{items{isnNode isNode isnHighNode due classifName, codOkato}}}";
                dynamic rr = await _prov.ExecuteDynamicAsync(field);

                i += 500;
                // Only an empty page ends the loop, so a short final page still costs one more
                // request.
                if (rr.data.regionClsPg.items.Count == 0) break;
                foreach (var item in rr.data.regionClsPg.items)
                {
                    int intG = Convert.ToInt32(item.isnNode);
                    // The parent id goes into a nullable int.
                    int? intP = GarbeVio.EdConvert.ToInt_N(item.isnHighNode);
                    bool node = Convert.ToBoolean(item.isNode);
                    string idc = CustomConverter.ToString(item.due);
                    string name = CustomConverter.ToString(item.classifName);
                    string code = CustomConverter.ToString(item.codOkato);

                    lst.Add(new Region_CL(intG, intP, node, idc, name, code));
                }
            }
            return lst.ToArray();
        }
    }
}
