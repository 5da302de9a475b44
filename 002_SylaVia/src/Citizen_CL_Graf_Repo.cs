/*
 * Loads every citizen record from the provider page by page and returns them as classifier items
 * holding each citizen's number and surname.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using BraroRa;
using EdModels;

namespace SylaVia
{
    public sealed class Citizen_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public Citizen_CL_Graf_Repo(IDeloProvider dp) : base(dp)
        {
        }
        public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            List<Citizen_CL> result = new List<Citizen_CL>();
            // The cursor starts at -1 and moves by the page size of 500, so the requests pass -1,
            // 499, 999 and so on.
            int after = -1;
            while (true)
            {
                // Tree is false, so only the deletion, node and surname conditions can apply.
                string qry = "{citizensPg(after:\"" + after.ToString() + "\",first: " + 500 + "," + GetFilter(cso, false, "citizenSurname") + "){items{isnCitizen,citizenSurname}}}";
                dynamic d = await _prov.ExecuteDynamicAsync(qry);
                after += 500;
                // Paging stops at the first empty page.
                if (d.data.citizensPg.items.Count == 0) break;
                foreach (dynamic el in d.data.citizensPg.items)
                {
                    int id = Convert.ToInt32(el.isnCitizen);
                    string citizenSurname = (string)el.citizenSurname;
                    result.Add(new Citizen_CL(id, citizenSurname));

                }
            }
            IClassif[] rslt = result.ToArray();
            return rslt;
        }
    }
}
