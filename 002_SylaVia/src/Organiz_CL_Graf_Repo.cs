/*
 * Loads organization classifier entries from the data provider by paging through a query and
 * turning each returned item into an Organiz_CL. Both methods build the query text, call
 * _prov.ExecuteDynamicAsync in a loop of 500-item pages, and stop only when a page comes back
 * empty. They map items the same way, including choosing one contact e-mail per organization.
 * GetAsync filters through the inherited GetFilter, while SearchByStringAsync builds its own
 * filter that matches a substring of classifName.
 */
using EdModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SylaVia
{
    #region ORGANIZ_O
    public sealed class Organiz_CL_Graf_Repo : _BaseGrafClassifRepo
    {
        public Organiz_CL_Graf_Repo(IDeloProvider prov) : base(prov) { }

        /// <summary>
        /// Returns every organization that matches the filter GetFilter builds from cso, collected
        /// across all pages into a single array.
        /// </summary>
        public async override Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
        {
            var items = new List<Organiz_CL>();

            // The paging cursor starts at -1 and grows by 500 after each request, so requests use
            // -1, 499, 999 and so on.
            int after = -1;

            while (true)
            {
                var q = @"{organizClsPg(after:"""+
                after + @""",first: " + 500+@","+
                GetFilter(cso, true,"classifName") +
                @"){items{isnNode isNode isnHighNode due classifName note inn zipcode address contactsPg(first:1000){items{eMail}}}}}";

                dynamic d = await _prov.ExecuteDynamicAsync(q);

                after = after + 500;

                // A short final page does not end the loop, so there is always one more request,
                // and only its empty result stops paging.
                if (d.data.organizClsPg.items.Count == 0)
                    break;

                foreach (var x in d.data.organizClsPg.items)
                {
                    int isnNode = Convert.ToInt32(x.isnNode);
                    int isnHighNode = Convert.ToInt32(x.isnHighNode);
                    bool isNode = Convert.ToBoolean(x.isNode);
                    string due = CustomConverter.ToString(x.due);
                    string classifName = CustomConverter.ToString(x.classifName);
                    string inn = CustomConverter.ToString(x.inn);
                    string zipcode = CustomConverter.ToString(x.zipcode);
                    // This is only the starting value, and the contact loop below replaces it
                    // whenever the item has at least one contact.
                    string eMail = Convert.ToString(x.contactsPg?.eMail);
                    string address = CustomConverter.ToString(x.address);
                    string note = CustomConverter.ToString(x.note);

                    // Keeps the first non-empty contact e-mail. If every contact's e-mail is
                    // empty, eMail ends up as the last contact's converted value.
                    if (x.contactsPg.items.Count > 0)
                    {
                        foreach (var cmail in x.contactsPg.items)
                        {
                            eMail = CustomConverter.ToString(cmail.eMail);
                            if (!string.IsNullOrEmpty(eMail))
                                break;
                        }
                    }

                    items.Add(new Organiz_CL(isnNode, isnHighNode, isNode, due, classifName, inn, zipcode, eMail, address, note));
                }
            }
            return items.ToArray();
        }

        public async override Task<IClassif[]> SearchByStringAsync(ClassifSelectorOptions cso, string filter)
        {
            var result = new List<Organiz_CL>();

            // Backslashes are escaped before quotes, so a"b\c becomes a\"b\\c. Reversing the order
            // would double the backslash that was just added before each quote.
            var escapedFilter = filter?.Replace("\\", "\\\\").Replace("\"", "\\\"");

            // When cso.Deleted is true, a condition that deleted equals 0 is placed before the
            // classifName contains condition inside the and list.
            var fullFilter = "and:[" + (
                cso.Deleted == true ?
                @"{deleted:{equal:{value:0}}}"
                :
                string.Empty)
                + @"{classifName:{contains:{value:""" + escapedFilter + @"""}}}]";

            int after = -1;

            while (true)
            {
                var q = @"{organizClsPg(after:""" +
                after + @""",first: " + 500 + @",filter:{" +
                fullFilter + @"}){items{isnNode isNode isnHighNode due classifName inn note zipcode address contactsPg(first:1000){items{eMail}}}}}";

                dynamic d = await _prov.ExecuteDynamicAsync(q);

                // This uses the same cursor stepping and empty-page stop as GetAsync.
                after = after + 500;

                if (d.data.organizClsPg.items.Count == 0)
                    break;

                foreach (var x in d.data.organizClsPg.items)
                {
                    int isnNode = Convert.ToInt32(x.isnNode);
                    int isnHighNode = Convert.ToInt32(x.isnHighNode);
                    bool isNode = Convert.ToBoolean(x.isNode);
                    string due = CustomConverter.ToString(x.due);
                    string classifName = CustomConverter.ToString(x.classifName);
                    string inn = CustomConverter.ToString(x.inn);
                    string zipcode = CustomConverter.ToString(x.zipcode);
                    string eMail = Convert.ToString(x.contactsPg?.eMail);
                    string address = CustomConverter.ToString(x.address);
                    string note = CustomConverter.ToString(x.note);

                    if (x.contactsPg.items.Count > 0)
                    {
                        foreach (var cmail in x.contactsPg.items)
                        {
                            eMail = CustomConverter.ToString(cmail.eMail);
                            if (!string.IsNullOrEmpty(eMail))
                                break;
                        }
                    }

                    // Each item is mapped exactly as in GetAsync, including the contact e-mail
                    // choice.
                    result.Add(new Organiz_CL(isnNode, isnHighNode, isNode, due, classifName, inn, zipcode, eMail, address, note));
                }
            }
            return result.ToArray();
        }
    }
    #endregion
}
