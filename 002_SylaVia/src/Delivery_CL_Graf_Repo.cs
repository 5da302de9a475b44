/*
 * Fetches delivery classifiers page by page, 500 per request, and turns each returned item into a
 * Delivery_CL.
 */
using System;
using System.Collections.Generic;

namespace SylaVia {
  public sealed class Delivery_CL_Graf_Repo : _BaseGrafClassifRepo {
    public Delivery_CL_Graf_Repo(IDeloProvider dp) : base(dp) { }
    public override async System.Threading.Tasks.Task<IClassif[]> GetAsync(ClassifSelectorOptions cso) {
      var result = new List<Delivery_CL>();
      // The cursor starts at -1 and grows by 500 (-1, 499, 999…), and the loop stops only when a
      // page comes back empty.
      for (int after = -1;;) {
        var s = "{deliveryClsPg(after:\"" + after + "\",first: " + 500 + "," + GetFilter(cso, false, "classifName") + "){items{isnLclassif,classifName}}}";
        var q = await _prov.ExecuteDynamicAsync(s);
        // A short but non-empty page still leads to one more request.
        after += 500;
        if (q.data.deliveryClsPg.items.Count == 0) break;
        foreach (var x in q.data.deliveryClsPg.items) {
          int isn_lclassif = Convert.ToInt32(x.isnLclassif);
          var classif_name = (string)x.classifName;
          result.Add(new Delivery_CL(isn_lclassif, classif_name));
        }
      }
      return result.ToArray();
    }
  }
}
