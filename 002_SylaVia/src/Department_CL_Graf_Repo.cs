/*
 * Loads department classifier entries through the provider held by the base repository and turns
 * each returned item into a Department_CL. Both methods send a paged departmentsPg query with an
 * "after" cursor that starts at -1 and grows by 500 each pass. They stop at the first empty page
 * and map the same item fields. GetAsync builds its filter from the selector options and drops
 * entries whose end date has passed, while SearchByStringAsync filters by a name substring and
 * keeps every item returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EdModels;
using GarbeVio;

// ReSharper disable InconsistentNaming
// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable UnusedMember.Global
// ReSharper disable RedundantNameQualifier

namespace SylaVia
{
    public sealed class Department_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public Department_CL_Graf_Repo(IDeloProvider prov) : base(prov) { }

        public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            var classifs = new List<Department_CL>();
            // The cursor is sent as a quoted string and grows by the page size on each pass: -1,
            // 499, 999 and so on.
            int after = -1;
            while (true)
            {
                var query = @"{departmentsPg(after:""" + after + @""",first: " + 500 + "," +
                    GetFilter(cso, true, "classifName") + @"){items{isnNode isNode cardFlag isnHighNode due classifName, endDate, weight}}}";
                dynamic result = await _prov.ExecuteDynamicAsync(query);
                after += 500;
                // The loop ends only when a page comes back empty, so reading the whole set always
                // costs one extra request.
                if (result.data.departmentsPg.items.Count == 0) break;
                foreach (var v in result.data.departmentsPg.items)
                {
                    DateTime? endDate = null;
                    var s = (string)CustomConverter.ToString(v.endDate);
                    // An empty or unparseable endDate leaves endDate null, and a null end date
                    // counts as still active.
                    if (!String.IsNullOrEmpty(s) && DateTime.TryParse(s, out var dt))
                        endDate = dt;

                    // An entry is skipped if its end date is at or before the current local time,
                    // so an entry that ended yesterday is dropped.
                    if (!endDate.HasValue || endDate.Value > DateTime.Now)
                    {
                        // isnNode becomes the numeric identifier, and the item's "due" field is
                        // kept as the separate string code.
                        int due = Convert.ToInt32(v.isnNode);
                        int? isnHigh = EdConvert.ToInt_N(v.isnHighNode);
                        bool isFolder = Convert.ToBoolean(v.isNode);
                        string due_code = CustomConverter.ToString(v.due);
                        string name = CustomConverter.ToString(v.classifName);
                        string cls = CustomConverter.ToString(v.cardFlag);
                        int weight = Convert.ToInt32(v.weight);
                        classifs.Add(new Department_CL(due, due_code, isnHigh, isFolder, cls, name, weight));
                    }
                }
            }
            return classifs.ToArray();
        }

        /// <summary>
        /// Поиск по наименованию
        /// </summary>
        public override async Task<IClassif[]> SearchByStringAsync(ClassifSelectorOptions cso, string filter)
        {
            var items = new List<Department_CL>();
            // The deleted-equals-0 clause is added only when cso.Deleted is exactly true. A value
            // of false or null adds nothing.
            string deleted = cso.Deleted == true ? "{deleted:{equal:{value:0}}}" : string.Empty;
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again. For example, a"b becomes a\"b. A null filter becomes an
            // empty string.
            string safeFilter = (filter ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            string by_name = "{classifName:{contains:{value:\"" + safeFilter + "\"}}}";
            string fullFilter = @"and:[" + deleted + by_name + @"]";
            int after = -1;
            while (true)
            {
                // This query does not request endDate, so search results are not filtered by
                // expiry.
                var query = @"{departmentsPg(after:""" + after + @""",first: " + 500 + @",filter:{" +
                    fullFilter + @"}){items{isnNode isNode cardFlag isnHighNode due classifName weight}}}";
                dynamic result = await _prov.ExecuteDynamicAsync(query);
                after += 500;
                if (result.data.departmentsPg.items.Count == 0) break;
                foreach (var v in result.data.departmentsPg.items)
                {
                    int due = Convert.ToInt32(v.isnNode);
                    int? isnHigh = EdConvert.ToInt_N(v.isnHighNode);
                    bool isFolder = Convert.ToBoolean(v.isNode);
                    string due_code = CustomConverter.ToString(v.due);
                    string name = CustomConverter.ToString(v.classifName);
                    string cls = CustomConverter.ToString(v.cardFlag);
                    int weight = Convert.ToInt32(v.weight);
                    items.Add(new Department_CL(due, due_code, isnHigh, isFolder, cls, name, weight));
                }
            }
            return items.ToArray();
        }
    }
}
