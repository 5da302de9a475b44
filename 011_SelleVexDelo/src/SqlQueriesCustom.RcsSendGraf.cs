/*
 * Builds the list of incoming and outgoing registration cards (kindDoc 1 or 3) to send through a
 * given delivery kind, using only the graph API. GetRCsSendForGrafAsync pages through docRcsPg for
 * the given cards. It then calls GetAddressesForGrafAsync once with all collected ISNs and gives
 * each card the addressees whose IsnRefDoc matches it. Both queries share the
 * AppCommandArgs.ShowAllToSend switch: when it is off, only deliveries with no sendDate count.
 */
using SylaVia;
using GarbeVio;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo {
    public static partial class SqlQueriesCustom {
        /// <summary>
        /// Список РК к отправке (API графов): вх./исх. РК доступных картотек с адресатами по правилу доставки
        /// </summary>
        [Obsolete("Untested query")]
        private static async Task<List<RcModel>> GetRCsSendForGrafAsync(CardModel[] cardList, int deliveryKindIsn) {
            var result = new List<RcModel>();
            // With ShowAllToSend off, the sendDate isNull condition sits inside the refSends any
            // filter. A card then qualifies only if it has an unsent delivery of this kind.
            string sentDateFilter = (AppCommandArgs.ShowAllToSend) ? "" : " sendDate:{isNull:true} ";
            // Each card ISN becomes a value entry; for example, ISNs 5 and 7 give {value:
            // 5},{value: 7}.
            string cardValues = String.Join(",", cardList.Select(x => @"{value: " + x.Isn.ToString() + "}"));
            // processed is the text cursor: -1 for the first page, then 499, 999 and so on, with
            // 500 cards per page.
            int rcLimit = 500, processed = -1;

            do {
                string q = @"{docRcsPg(after:""" + processed.ToString() + @""",first:" + rcLimit.ToString() +
                    @",filter:{and:{kindDoc:{in:[{value: 1},{value: 3}]} isnCardReg:{in:[" + cardValues + @"]} " +
                    @"refSends:{any:{isnDelivery:{equal:{value:" + deliveryKindIsn.ToString() + @"}} " + sentDateFilter + @"}}}},orderby:{isnDoc:Asc})" +
                    @"{items {isnDoc,kindDoc,docDate,isnCardReg,dueDocgroup,freeNum,annotat,refFiles{isnRefFile}}}}";
                var taskRcs = await Hatiko.CurrentProvider.ExecuteDynamicAsync(q);
                // The cursor advances before the empty check, and only an empty page ends the
                // loop.
                processed += rcLimit;
                if (taskRcs.data.docRcsPg.items.Count == 0) {
                    break;
                }
                foreach (var item in taskRcs.data.docRcsPg.items) {
                    int isnDoc = Convert.ToInt32(item.isnDoc);
                    int isnCardReg = Convert.ToInt32(item.isnCardReg);
                    int kindDoc = Convert.ToInt32(item.kindDoc);
                    // Only the number of attached files is kept, not their ISNs.
                    int fileCount = Convert.ToInt32(item.refFiles.Count);
                    string freeNum = Convert.ToString(item.freeNum);
                    string annotat = Convert.ToString(item.annotat);
                    string dueDocgroup = Convert.ToString(item.dueDocgroup);
                    DateTime docDate = EdDateTimeExtensions.TryGetDateTime((object)item.docDate);
                    // The card's DCode is looked up in cardList by isnCardReg; an empty string is
                    // stored when no card matches.
                    string regCardDue = cardList.FirstOrDefault(x => x.Isn == isnCardReg)?.DCode;
                    result.Add(new RcModel(isnDoc, freeNum, docDate, kindDoc, annotat, fileCount, isnCardReg, regCardDue ?? "", dueDocgroup));
                }
            } while (true);

            // Returning early avoids an address query with an empty ISN list.
            if (result.Count == 0) {
                return result;
            }
            List<AddrModelSimple> addrs = await GetAddressesForGrafAsync(deliveryKindIsn, result.Select(x => x.Isn).ToArray());
            foreach (RcModel rc in result) {
                // Each card gets only its own addresses; a card with none gets an empty array.
                rc.AddrList = addrs.Where(x => x.IsnRefDoc == rc.Isn).ToArray();
            }
            return result;
        }

        private static async Task<List<AddrModelSimple>> GetAddressesForGrafAsync(int deliveryKindIsn, int[] rcIsns) {
            // Stays null until the first non-empty page, where it is sized from totalCount.
            List<AddrModelSimple> result = null;
            string sentDateFilter = (AppCommandArgs.ShowAllToSend) ? "" : " sendDate:{isNull:true} ";
            string[] fArr = rcIsns.Select(x => @"{value: " + x.ToString() + "}").ToArray();
            string rcValues = String.Join(",", fArr);
            int linksLimit = 500, processed = -1;

            do {
                // Uses the same delivery kind and sendDate rule as the card query, so the
                // addresses match the deliveries that selected the cards.
                string q = @"{refSendsPg(after:""" + processed.ToString() + @""",first:" + linksLimit.ToString() + 
                    @",filter:{and:{isnDelivery:{equal:{value:" + deliveryKindIsn.ToString() + @"}} " + sentDateFilter + 
                    @"isnRefDoc:{in:[" + rcValues + @"]}}}){totalCount,items {isnRefDoc,sendDate,sendPerson,isnDelivery,isnRefSend,organizCl {isnNode,contactsPg {items {duty}}classifName}}}}";
                var taskRefSends = await Hatiko.CurrentProvider.ExecuteDynamicAsync(q);
                processed += linksLimit;
                if (taskRefSends.data.refSendsPg.items.Count == 0) {
                    break;
                }
                if (result == null) {
                    int count = Convert.ToInt32(taskRefSends.data.refSendsPg.totalCount);
                    result = new List<AddrModelSimple>(count);
                }
                foreach (var item in taskRefSends.data.refSendsPg.items) {
                    int refSend = Convert.ToInt32(item.isnRefSend);
                    int refDoc = Convert.ToInt32(item.isnRefDoc);
                    string sendTo = Convert.ToString(item.sendPerson);
                    OrganizModel org;
                    // A delivery with no linked organization gets an OrganizModel with ISN -1 and
                    // an empty name.
                    if (item.organizCl != null) {
                        int orgIsnNode = Convert.ToInt32(item.organizCl.isnNode);
                        string orgClName = Convert.ToString(item.organizCl.classifName);
                        org = new OrganizModel(orgIsnNode, orgClName);
                    } else {
                        org = new OrganizModel(-1, String.Empty);
                    }
                    result.Add(new AddrModelSimple(refSend, org, refDoc, sendTo));
                }
            } while (true);
            // Returns an empty list, not null, when no addresses were found.
            return result ?? new List<AddrModelSimple>();
        }
    }
}
