/*
 * Base for classifier repositories backed by the provider. It holds the provider and builds the
 * filter argument that subclasses splice into their query strings. The parent-UID overload writes
 * the parent into the options and calls the option-based fetch. Fetch and search throw
 * NotSupportedException unless a subclass overrides them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraroRa;
using System;

namespace SylaVia
{
    public abstract class _BaseGrafClassifRepo : IGrafClassifRepo
    {
        internal IDeloProvider _prov { get; }
        protected _BaseGrafClassifRepo(IDeloProvider prov)
        {
            _prov = prov;
        }

        protected string GetFilter(ClassifSelectorOptions cso, bool tree, string filterProp = "classifName")
        {
            string filter = string.Empty;
            List<string> list = new List<string>();
            // With Deleted unset, only records whose deleted flag is 0 are requested.
            if (!cso.Deleted.HasValue)
                list.Add("{deleted:{equal:{value:0}}}");
            if (cso.ItemType == ItemTypeKind.Node)
                list.Add("{isNode:{equal:{value:0}}}");
            if (!string.IsNullOrEmpty(cso.Filter))
            {
                // Backslashes are escaped before quotes, so a"b becomes a\"b and the added
                // backslash is not doubled.
                string contains = cso.Filter.Replace("\\", "\\\\").Replace("\"", "\\\"");
                list.Add("{" + filterProp + ":{contains:{value:\"" + contains + "\"}}}");
            }
            // A text search drops the parent condition so matches come from the whole tree, and an
            // empty BaseUID means root node 0.
            if (tree && string.IsNullOrEmpty(cso.Filter))
            {
                string hostNode = (string.IsNullOrEmpty(cso.BaseUID)) ? "0" : cso.BaseUID;
                list.Add("{isnHighNode:{equal:{value:" + hostNode + "}}}");
            }
            if (tree)
            {
                list.Add("{isnHighNode:{isNull:false}}");
            }
            // No conditions give an empty string, one is used alone, and several are joined with
            // and.
            switch (list.Count)
            {
                case 0:
                    return filter;
                case 1:
                    return "filter:" + list[0];
                default:
                    return "filter:{and:[" + string.Join(",", list) + "]}";
            }
        }

        public virtual Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            throw new NotSupportedException();
        }

        public async Task<IClassif[]> GetAsync(string parentUID, ClassifSelectorOptions cso)
        {
            // This changes the caller's options object, which keeps the new BaseUID after the
            // call.
            cso.BaseUID = parentUID;
            return await GetAsync(cso);
        }

        public virtual Task<IClassif[]> SearchByStringAsync(ClassifSelectorOptions cso, string filter)
        {
            throw new NotSupportedException();
        }
    }
}
