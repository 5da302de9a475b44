/*
 * Reads user lists through GraphQL text queries sent to the owner's ExecuteDynamicAsync and turns
 * the dynamic results into DpUserListItem objects. List queries are paged 500 rows at a time until
 * a page comes back empty. Each list found then gets its children: the list's entries are read,
 * and each entry is resolved to department rows, which are sorted by weight. Only the DEPARTMENT
 * kind is handled; the public methods throw for any other kind.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed class GrafUserLists : _BaseSubProvider, IUserLists
    {
        internal GrafUserLists(IDeloProvider owner) : base(owner)
        {
        }

        public async Task<List<DpUserListItem>> GetUserListsAsync(UserListKind listKind)
        {
            List<DpUserListItem> res = new List<DpUserListItem>();

            // The paging value starts at -1 and grows by 500 per request, so the requests send
            // "-1", "499", "999" and so on. It goes out as a quoted string.
            int after = -1;
            while (true)
            {
                // Filters on classifier 104 and on the active user's Isn. The values are joined
                // straight into the query text.
                string gql_string = "{userListsPg(after:\"" + after.ToString() + "\",first: " + (500).ToString() + ",filter:{and:[{classifId:{equal:{value:" + (104).ToString() + "}}},{isnLclassif:{equal:{value:" + Owner.ActiveUser.Isn.ToString() + "}}}]}){items {isnList isnLclassif name weight refIsnList}}}";

                dynamic ls = await Owner.ExecuteDynamicAsync(gql_string);
                after += 500;
                // The loop stops only on an empty page, so one more request is always made after
                // the last page that had rows.
                if (ls.data.userListsPg.items.Count == 0) break;
                foreach (dynamic item in (System.Collections.IEnumerable)ls.data.userListsPg.items)
                {
                    var dpUserItem = new DpUserListItem(
                        Convert.ToInt32(item.isnList),
                        Convert.ToInt32(item.isnLclassif),
                        Convert.ToString(item.name),
                        Convert.ToInt32(item.weight),
                        Convert.ToInt32(item.refIsnList)
                        ); ;
                    res.Add(dpUserItem);
                }
            }

            // Every page is fetched before the kind is checked, so a kind other than DEPARTMENT
            // still costs the full list query before it throws.
            if (listKind == UserListKind.DEPARTMENT)
            {
                foreach (var ulist in res)
                {
                    // Children are looked up by REF_ISN_LIST, not by the list's own isnList. Each
                    // list's lookup is awaited in turn.
                    DpUserListItem[] childs = await GetUserList_104_DEPARTMENT_ItemsAsync(ulist.REF_ISN_LIST);
                    ulist.Childs = childs.OrderBy(x => x.WEIGHT).ToArray();
                }
            }
            else
                throw new Exception("not realized");

            return res;
        }

        public async Task<DpUserListItem[]> GetUserListItemsAsync(UserListKind listKind, int isnList)
        {
            if (listKind == UserListKind.DEPARTMENT) return await GetUserList_104_DEPARTMENT_ItemsAsync(isnList);
            else throw new Exception("not realized");
        }

        public async Task<List<DpUserListItem>> GetGeneralDepsUserListItemsAsync()
        {
            List<DpUserListItem> res = new List<DpUserListItem>();

            int after = -1;
            while (true)
            {
                // Same paging as the per-user query, but it takes lists whose isnLclassif is below
                // zero and does not filter by user. Names are trimmed here, which
                // GetUserListsAsync does not do.
                string gql_string = "{userListsPg(after:\"" + after.ToString() + "\",first: " + (500).ToString() + ",filter:{and:[{classifId:{equal:{value:" + (104).ToString() + "}}},{isnLclassif:{less:{value:0}}}]}){items {isnList isnLclassif name weight refIsnList}}}";

                dynamic ls = await Owner.ExecuteDynamicAsync(gql_string);
                after += 500;
                if (ls.data.userListsPg.items.Count == 0) break;
                foreach (dynamic item in (System.Collections.IEnumerable)ls.data.userListsPg.items)
                {
                    int isnList = Convert.ToInt32(item.isnList);
                    int isnLclassif = Convert.ToInt32(item.isnLclassif);
                    string name = Convert.ToString(item.name)?.Trim();
                    int weight = Convert.ToInt32(item.weight);
                    int refIsnList = Convert.ToInt32(item.refIsnList);
                    var dpUserItem = new DpUserListItem(isnList, isnLclassif, name, weight, refIsnList);
                    res.Add(dpUserItem);
                }
            }

            foreach (var ulist in res)
            {
                DpUserListItem[] childs = await GetUserList_104_DEPARTMENT_ItemsAsync(ulist.REF_ISN_LIST);
                ulist.Childs = childs.OrderBy(x => x.WEIGHT).ToArray();
            }

            return res;
        }

        /// <summary>
        /// Makes one request for the list's entries. For each entry it pages departments whose
        /// isnNode equals the entry's refIsn and whose deleted flag is 0. Each entry costs at least
        /// two department requests, because the paging ends only on an empty page.
        /// </summary>
        private async Task<DpUserListItem[]> GetUserList_104_DEPARTMENT_ItemsAsync(int isnList)
        {
            List<DpUserListItem> res = new List<DpUserListItem>();
            var gql_string = "{getUserLists(isnList:" + isnList.ToString() + "){listItems{refIsn,weight,isnList}}}";
            dynamic o = await Owner.ExecuteDynamicAsync(gql_string);
            foreach (dynamic item in (System.Collections.IEnumerable)o.data.getUserLists.listItems)
            {
                int after = -1;
                while (true)
                {
                    // Here refIsn is joined into the query as a dynamic value, without ToString.
                    gql_string = "{departmentsPg(after:\"" + after.ToString() + "\",first: " + (500).ToString() + ",filter:{and:[{deleted:{equal:{value:0}}},{isnNode:{equal:{value:" + item.refIsn + "}}}]}){" + "items{isnNode due classifName isNode}}}";
                    dynamic p = await Owner.ExecuteDynamicAsync(gql_string);
                    after += 500;
                    if (p.data.departmentsPg.items.Count == 0) break;
                    foreach (dynamic item2 in (System.Collections.IEnumerable)p.data.departmentsPg.items)
                    {
                        int vdCodeDep = Convert.ToInt32(item2.isnNode);
                        // The explicit string cast lets ?.Trim return null when due is null.
                        string vdNameDep = ((string)item2.due)?.Trim();
                        string vdClassifNameDep = ((string)item2.classifName)?.Trim();
                        int isnNodeDep = Convert.ToInt32(item2.isNode);
                        int isnListDep = Convert.ToInt32(item.isnList);
                        int weightDep = Convert.ToInt32(item.weight);
                        // Every department row found for one entry gets that entry's isnList and
                        // weight. Rows from the same entry therefore tie when callers sort by
                        // WEIGHT, and a stable OrderBy keeps them in fetch order.
                        DpUserListItem newItem = new DpUserListItem(isnListDep, vdCodeDep, vdNameDep, weightDep, vdClassifNameDep);
                        res.Add(newItem);
                    }
                }
            }
            return res.ToArray();
        }
    }
}
