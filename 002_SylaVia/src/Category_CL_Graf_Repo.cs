/*
 * Loads address categories through a query string that requests pages of 500 items. Each page's
 * items become Category_CL objects, and loading stops at the first page that comes back empty.
 */
using System;
using System.Collections.Generic;

namespace SylaVia {
  /// <summary>Категории адресатов (ADDR_CATEGORY_CL) графа</summary>
  public sealed class Category_CL_Graf_Repo : _BaseGrafClassifRepo {
    public Category_CL_Graf_Repo(IDeloProvider dp) : base(dp) { }
    public override async System.Threading.Tasks.Task<IClassif[]> GetAsync(ClassifSelectorOptions cso) {
      var result = new List<Category_CL>();
      // after starts at -1 and grows by 500 after each request, so pages are requested with after
      // set to -1, 499, 999 and so on.
      for (int after = -1;;) {
        var s = "{addrCategoryClsPg(after:\"" + after + "\",first: " + 500 + "," + GetFilter(cso, false, "classifName") + "){items{isnLclassif,classifName}}}";
        var q = await _prov.ExecuteDynamicAsync(s);
        after += 500;
        if (q.data.addrCategoryClsPg.items.Count == 0) break;
        foreach (var x in q.data.addrCategoryClsPg.items)
          result.Add(new Category_CL(x.isnLclassif, x.classifName));
      }
      return result.ToArray();
    }
  }
}
