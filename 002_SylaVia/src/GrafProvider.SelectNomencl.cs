/*
 * Loads departments and open nomenclature entries page by page, links each entry to the
 * departments with the same DUE, and shows a selection dialog. It returns the entry the user
 * picked, or null when the dialog is not confirmed. Departments are requested with isNode 0 and a
 * non-null parent, ordered by weight; nomenclature entries with closed 0, ordered by due. Both
 * loops read every page before the dialog is built.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Data;
using System.Windows.Forms;
using System.Dynamic;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        #region Methods

        async public Task<NomenclModel> SelectNomenclAsync()
        {
            var deps = new List<DepartmentModelSS>();
            var noms = new List<NomenclModel>();
            
            // The cursor starts at -1 and grows by 500 after each request, giving after values -1,
            // 499, 999 and so on. An empty page ends the loop.
            int after = -1;

            while (true)
            {
                string query = @"{result:departmentsPg(after:""" + after.ToString() + @""",first: " + 500.ToString() + @",filter:{and:[{isNode:{equal:{value:0}}}{isnHighNode:{notEqual:{value:null}}}]}orderby:{weight:Asc}){items{classifName,isnNode,isnHighNode,deleted,due}}}";
                var result = await ExecuteDynamicAsync(query);

                after += 500;

                if (result.data.result.items.Count == 0)
                    break;

                for (int i = 0; i < result.data.result.items.Count; i++)
                {
                    var item = result.data.result.items[i];

                    int isnNode = Convert.ToInt32(item.isnNode);
                    string classifName = (string)item.classifName;
                    int isnHighNode = Convert.ToInt32(item.isnHighNode);
                    string due = (string)item.due;
                    bool deleted = Convert.ToBoolean(item.deleted);

                    deps.Add(new DepartmentModelSS(classifName, isnNode, isnHighNode, due, deleted));
                }

                // HasChild is recomputed over all departments collected so far after every page. A
                // child arriving on a later page therefore still marks its parent once that page
                // is read.
                foreach (var dp in deps)
                    dp.HasChild = deps.Any(x => x.ISN_HIGH_NODE == dp.ISN_NODE);
            }

            after = -1;

            while (true)
            {
                string query = @"{result:nomenklClsPg(after:""" + after.ToString() + @""",first: " + 500.ToString() + @",filter:{closed:{equal:{value:0}}}orderby:{due:Asc}){items{endYear,eDocument,isnLclassif,classifName,yearNumber,due,nomNumber,security}}}";

                var result = await ExecuteDynamicAsync(query);

                after += 500;

                if (result.data.result.items.Count == 0)
                    break;

                for (int i = 0; i < result.data.result.items.Count; i++)
                {
                    var item = result.data.result.items[i];
                    // A missing end year stays null rather than becoming zero.
                    int? endYear = null;

                    if (item.endYear != null)
                        endYear = Convert.ToInt32(item.endYear);

                    int eDocument = Convert.ToInt32(item.eDocument);
                    int isnLclassif = Convert.ToInt32(item.isnLclassif);
                    string classifName = (string)item.classifName;
                    int yearNumber = Convert.ToInt32(item.yearNumber);
                    string due = (string)item.due;
                    string nomerNumber = (string)item.nomNumber;
                    string security = (string)item.security;

                    noms.Add(new NomenclModel(isnLclassif, classifName, yearNumber, endYear, due, nomerNumber, security, eDocument));
                }
            }

            foreach (var dp in deps)
            {
                // Each department gets every entry whose DUE equals its own. An entry that matches
                // no department appears under none.
                dp.NomenclList.AddRange(noms.Where(x => x.DUE == dp.DUE));
            }

            var sel = new NomenklSelectorDialogV2(deps.ToArray());
            var dres = sel.ShowDialog();

            // ShowDialog returns a nullable bool, so anything but an explicit true, including
            // cancelling or closing, yields null.
            if (dres.HasValue && dres.Value == true)
                return sel.SelectedNomencl;

            return null;
        }

        #endregion
    }
}
