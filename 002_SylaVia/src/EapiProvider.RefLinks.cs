/*
 * Builds the list of links from one registration card to other cards, tagging each link type and
 * its back link with a category taken from LINK_CL. A lookup from classifier ISN to LINK_TYPE is
 * loaded first, only for rows with LINK_TYPE above zero. Each LinkRef on the card is then mapped,
 * and the linked card is loaded through GetFlatRcAsync when its ErrCode is zero.
 */
using EApi;
using BraroRa;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace SylaVia
{
    /// <summary>
    /// Поставщик данных, использующий COM-интерфейс ЕОС
    /// </summary>
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Получает связи регистрационной карточки
        /// </summary>
        /// <param name="rcIsn">Идентификатор регистрационной карточки</param>
        /// <returns>Список связей с указанием категорий типов связей</returns>
        public async Task<DpRefLink[]> GetRefLinksAsync(int rcIsn)
        {
            var dti = (DataTable)await ExecuteDynamicAsync("select ISN_LCLASSIF, LINK_TYPE from LINK_CL where link_type>0");
            // Keyed by ISN_LCLASSIF; Add throws if the query returns the same ISN twice, which
            // fails the whole call.
            var d = new Dictionary<int, int>();
            foreach (DataRow r in dti.Rows)
            {
                d.Add(Convert.ToInt32(r[0]), Convert.ToInt32(r[1]));
            }
            var rc = EosLogic.GetRc(rcIsn);
            var linkCnt = Convert.ToInt32(rc.LinkCnt);
            var a = new DpRefLink[linkCnt];
            for (var i = 0; i < linkCnt; i++)
            {
                LinkRef refrc = rc.LinkRef[i];
                var refLink = new DpRefLink
                {
                    Isn = Convert.ToInt32(refrc.Isn),
                    RcKind = Convert.ToString(refrc.RcKind),
                };
                if (refrc.RcLink.ErrCode == 0)
                {
                    // Only links whose target reports ErrCode zero get RcLink filled, and each
                    // linked card is awaited before the next link is read.
                    refLink.RcLink = await GetFlatRcAsync(Convert.ToInt32(refrc.RcLink.Isn), true);
                }
                var dldlink = Convert.ToInt32(refrc.TypeLink.Isn);
                refLink.TypeLink = new DpTypeLink(dldlink, Convert.ToString(refrc.TypeLink.Name));
                // Example: a LINK_CL row (12, 3) gives type link 12 the category (LinkCategory)3;
                // types missing from the lookup, including those with LINK_TYPE 0 or less, get
                // LinkCategory.empty.
                if (d.ContainsKey(refLink.TypeLink.Isn))
                {
                    refLink.TypeLink.Category = (LinkCategory)d[refLink.TypeLink.Isn];
                }
                else
                {
                    refLink.TypeLink.Category = LinkCategory.empty;
                }
                refLink.BackLinkIsn = Convert.ToInt32(refrc.TypeLink.BackLink.Isn);
                refLink.BackLinkName = Convert.ToString(refrc.TypeLink.BackLink.Name);
                // The back link is categorised by the same lookup and with the same fallback to
                // LinkCategory.empty.
                if (refLink.BackLinkIsn != null && d.ContainsKey(refLink.BackLinkIsn.Value))
                {
                    refLink.BackLinkCategory = (LinkCategory)d[refLink.BackLinkIsn.Value];
                }
                else
                {
                    refLink.BackLinkCategory = LinkCategory.empty;
                }
                a[i] = refLink;
            }
            return a;
        }
    }
}
