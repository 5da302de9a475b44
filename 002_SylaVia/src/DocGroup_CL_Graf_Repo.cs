/*
 * Loads every document-group classifier entry by paging a GraphQL-style query through the provider
 * 500 rows at a time. Each returned row becomes a DocGroup_CL, and all rows are returned as one
 * array.
 */
using GarbeVio;
using EdModels;
using DravoLio;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace SylaVia
{
    public sealed class DocGroup_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public DocGroup_CL_Graf_Repo(IDeloProvider prov) : base(prov) { }

        /// <summary>
        /// Асинхронное получение списка видов групп
        /// </summary>
        /// <param name="cso">опции селектора классификатора</param>
        public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            var items = new List<DocGroup_CL>(); //выходной массив

            // This is the paging cursor sent as the after argument. It starts at -1 and grows by
            // 500 per request, so the requests use -1, 499, 998 and so on.
            var after = -1;
            while(true)
            {
                var query = @"{
                        docgroupClsPg(after:""" + after +
                        @""",first: " + 500 +
                        "," + GetFilter(cso, true, "classifName") +
                        ") {" +
                            @"items {isnNode isNode isnHighNode due classifName rcType}" +
                        @"}" +
                    "}";

                var data = await _prov.ExecuteDynamicAsync(query);
                after += 500;
                // Only an empty page ends the loop, so a full read costs one extra request after
                // the last non-empty page.
                if (data.data.docgroupClsPg.items.Count == 0) break;
                foreach (var d in data.data.docgroupClsPg.items)
                {
                    var isnNode = (int)Convert.ToInt32(d.isnNode);
                    var isnHighNode = (int?)EdConvert.ToInt_N(d.isnHighNode);
                    var isNode = (bool)Convert.ToBoolean(d.isNode);
                    var due = (string)CustomConverter.ToString(d.due);
                    var classifName = (string)CustomConverter.ToString(d.classifName);

                    DocgroupRcType rcType;
                    // If the rcType text does not parse, TryParse leaves rcType at the enum's
                    // default value, and the row is still added.
                    Enum.TryParse<DocgroupRcType>((string)Convert.ToString(d.rcType), out rcType);

                    var itm = new DocGroup_CL(isnNode, isnHighNode, isNode, due, classifName, rcType);

                    items.Add(itm);
                }
            }

            return items.ToArray();
        }
    }
}
