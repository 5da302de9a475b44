/*
 * Builds a registration card's links to other cards. It first pages through every link classifier
 * that has a link type and records which category each classifier ISN maps to. It then reads the
 * card's refLinks and loads a flat card for each linked document, one awaited request at a time.
 * Each link gets its type and back link, with categories looked up in that map; classifiers
 * missing from the map get LinkCategory.empty.
 */
using GarbeVio;
using EdModels;
using DravoLio;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {

        public async Task<DpRefLink[]> GetRefLinksAsync(int rcIsn)
        {
            // Maps a classifier ISN to its LinkCategory, stored as int. It is filled completely
            // before any link is processed, because both the forward and the back link lookups
            // read it.
            Dictionary<int, int> dictRcLinkcls = new Dictionary<int, int>();
            //Получаем список классификаторов связок и загружаем их в словарь(dictRcLinkcls), с ключем Isn классификатора
            var i = -1;
            // The cursor starts at "-1" and advances by the page size of 500, so pages are
            // requested after -1, 499, 999 and so on. The first empty page ends the loop.
            while (true)
            {
                var query = "{linkClsPg(after:\"" + i.ToString() + "\",first: " + 500.ToString() + ",filter:{and:{linkType:{isNull:false}}}){items{isnLclassif,linkType}}}";
                var obj = await ExecuteDynamicAsync(query);
                if (obj.data.linkClsPg.items.Count == 0) break;
                foreach (var item in obj.data.linkClsPg.items)
                {
                    LinkCategory linkCategory = LinkCategory.empty;
                    // Only the three known type strings get a category. Any other type is still
                    // stored, as LinkCategory.empty.
                    switch (Convert.ToString(item.linkType))
                    {
                        case "Execution":
                            linkCategory = LinkCategory.Исполнение;
                            break;
                        case "Repeat":
                            linkCategory = LinkCategory.Повторность;
                            break;
                        case "Projects":
                            linkCategory = LinkCategory.Проекты;
                            break;
                        default:
                            break;
                    }
                    // Add throws if the same classifier ISN appears twice across pages.
                    dictRcLinkcls.Add(Convert.ToInt32(item.isnLclassif), (int)linkCategory);
                }
                i += 500;
            }
            //Строка запроса
            var q = "{getDocRc(isnDoc:" + rcIsn + "){refLinks{kindDoc,isnRefLink,isnLinkedDoc,linkCl{isnLclassif,classifName},pareLink {linkCl {isnLclassif,classifName}}}}}";
            //Получаем исходные данные
            var j = await ExecuteDynamicAsync(q);
            DpRefLink[] result = new DpRefLink[j.data.getDocRc.refLinks.Count];
            for (int idxRefLink = 0; idxRefLink < j.data.getDocRc.refLinks.Count; idxRefLink++)
            {
                var itemRefLink = j.data.getDocRc.refLinks[idxRefLink];
                DpRefLink newLink = new DpRefLink();
                newLink.Isn = Convert.ToInt32(itemRefLink.isnRefLink);
                // The numeric document kind picks the card type name: 1, 2, 3, 4 and 7 map to
                // RcIn, RcLet, RcOut, Free and RcPrj. Any other value leaves RcKind unset.
                switch ((int)Convert.ToInt32(itemRefLink.kindDoc))
                {
                    case 1:
                        newLink.RcKind = "RcIn";
                        break;

                    case 2:
                        newLink.RcKind = "RcLet";
                        break;

                    case 3:
                        newLink.RcKind = "RcOut";
                        break;

                    case 4:
                        newLink.RcKind = "Free";
                        break;

                    case 7:
                        newLink.RcKind = "RcPrj";
                        break;

                    default:
                        break;
                }
                var link = Convert.ToInt32(itemRefLink.isnLinkedDoc);
                // Each link triggers one awaited GetFlatRcAsync call, so a card with n links
                // issues n more requests after the link query.
                var flatRc = await GetFlatRcAsync(link, true);
                newLink.RcLink = flatRc;
                int isn = Convert.ToInt32(itemRefLink.linkCl.isnLclassif);
                string n = (string)itemRefLink.linkCl.classifName;
                newLink.TypeLink = new DpTypeLink(isn, n);
                // The link type's category is empty when its classifier was not among those loaded
                // with a link type.
                if (dictRcLinkcls.ContainsKey(newLink.TypeLink.Isn))
                {
                    newLink.TypeLink.Category = (LinkCategory) dictRcLinkcls[newLink.TypeLink.Isn];
                }
                else
                {
                    newLink.TypeLink.Category = LinkCategory.empty;
                }
                // The back link ISN and name are filled only when a paired link exists; otherwise
                // they are not set here.
                if (itemRefLink.pareLink != null)
                {
                    newLink.BackLinkIsn = Convert.ToInt32(itemRefLink.pareLink.linkCl.isnLclassif);
                    newLink.BackLinkName = Convert.ToString(itemRefLink.pareLink.linkCl.classifName);
                }
                // The null check comes before the cast because casting a null BackLinkIsn to int
                // would throw. An unknown or absent back link gets the empty category.
                if (newLink.BackLinkIsn != null && dictRcLinkcls.ContainsKey((int)newLink.BackLinkIsn))
                {
                    newLink.BackLinkCategory = (LinkCategory)dictRcLinkcls[(int)newLink.BackLinkIsn];
                }
                else
                {
                    newLink.BackLinkCategory = LinkCategory.empty;
                }
                result[idxRefLink] = newLink;
            }
            return result;
        }
    }
}
