/*
 * Builds CardsForRegistration, the list of registration-permitted cards with the document groups
 * each may register into. It first pages through the active user's card/doc-group permission
 * records, then pages through non-deleted Incoming and CitizenLetter doc group classifier entries.
 * For each card it applies that card's records from shallowest to deepest due, adding node groups
 * under allowed prefixes and removing groups under denied ones. It reads AvailableCards,
 * ActiveUser and DB_VERSION, and writes only CardsForRegistration.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Формирование функций на закладку регистрации(!)
        /// Формируем DocGroup по списку карточек, где выделяют группам док-в, привязанным к операции(им) регистрации(!)
        /// </summary>
        /// <returns></returns>
        [Obsolete("Untested")]
        private async Task FillCardsForRegDialogAsync()
        {
            // Decides below whether the eDocument field is read or replaced by 0.
            bool goodSedDbVer = BaseProvider.IsDBVerIsGreaterThan15_3(DB_VERSION);

            //исходные данные Функциональных карточек (с правами на этот самый функционал)
            var cardsWithRegPermission = AvailableCards.Where(x => x.PermissionsG.Contains(FuncList._01_Регистрация_документов)).ToArray();

            //короче, формируем в векторе(скалларное поле) UserCardDocGroups запись вида { CardDue,DocGroupDue,Allowed } на основании UserCardDocGroupsPg:[UserCardDocGroup]
            //конечный вектор все также должен включать все функции, доступные юзеру (или это будет применяться на другом уровне data access?)

            CardsForRegistration = new List<CardFullModel>();//reset?

            // The list is reset before this check, so every early return leaves
            // CardsForRegistration empty rather than holding a previous result.
            if (cardsWithRegPermission == null) return;

            var usrCardDocGroups = new List<UserCardDocGroup>();
            // Each card due becomes a {value:"..."} entry for the dueCard "in" filter; with no
            // cards the result is empty and the method returns.
            var cardsDuesStr = string.Join(string.Empty, cardsWithRegPermission.Select(x => "{value:\"" + x.DCode.ToString() + "\"}"));
            if (string.IsNullOrEmpty(cardsDuesStr)) return;

            #region вектор таких кортежей {карточка;кат.шифр;причина} т.е. какие перекоды (расщ.карточка + запись кат.шифр) д/б добавлены/исключены из результата

            // Paging cursor: starts at -1 and grows by 500 per request, so 1200 records are
            // fetched at after -1, 499 and 999, and the request at 1499 returns no items and ends
            // the loop.
            var after = -1;
            String iql;
            dynamic rslt;
            do
            {
                // Asks for the active user's records for the given cards with funcNum 1, returning
                // the card due, the doc group due and the allowed flag.
                iql = "{" +
                $"userCardDocgroupsPg(after:\"{after}\",first: {500}," +
                $"filter:{{and:[{{isnLclassif:{{equal:{{value:{ActiveUser.Isn}}}}}}}" +
                $"{{dueCard:{{in:[{cardsDuesStr}]}}}}" +
                "{funcNum:{equal:{value:1}}}" +
                "]}){items {dueCard due allowed}}}";

                rslt = await ExecuteDynamicAsync(iql);
                after += 500;
                for (int i = 0; i < rslt.data.userCardDocgroupsPg.items.Count; i++)
                {
                    var q = rslt.data.userCardDocgroupsPg.items[i];
                    string cardDue = Convert.ToString(q.dueCard);
                    string docGroupDue = Convert.ToString(q.due);
                    int allowed = Convert.ToInt32(q.allowed);
                    usrCardDocGroups.Add(new UserCardDocGroup(cardDue, docGroupDue, allowed));
                }
            }
            while (rslt.data.userCardDocgroupsPg.items.Count != 0);
            #endregion

            //вектор EdDocGroupModel --> Изх:Входящие:Письма
            var allDocGroups = new List<EdDocGroupModel>();

            // With no permission records no card is added at all, so CardsForRegistration stays
            // empty.
            if (usrCardDocGroups.Count > 0)
            {
                //фильтрует PPW-классификаторы по ФЕДЕРАЛЬНОМУ типу вх | письмо : кассет.док.групп, котор. полагается брать, на основании связки родительских виртуальных карточек
                after = -1;
                do
                {
                    // Same paging scheme as above, over doc group classifier entries that are not
                    // deleted and whose rcType is Incoming or CitizenLetter.
                    iql = "{" +
                        $"docgroupClsPg(after:\"{after}\",first: {500}," +
                        $"filter:{{and:[{{deleted: {{equal: {{value: 0}}}}}}{{or:[{{rcType: {{equal: {{value: Incoming}}}}}}{{rcType: {{equal: {{value: CitizenLetter}}}}}}]}}]}}){{items {{isnNode,due,isNode,classifName,shablon,rcType,eDocument,layer}}}}}}";

                    rslt = await ExecuteDynamicAsync(iql);
                    after += 500;
                    for (int i = 0; i < rslt.data.docgroupClsPg.items.Count; i++)
                    {
                        var o = rslt.data.docgroupClsPg.items[i];
                        var isn = Convert.ToInt32(o.isnNode);
                        var due = Convert.ToString(o.due);
                        var isNode = Convert.ToInt32(o.isNode);
                        var name = Convert.ToString(o.classifName);
                        var pattern = Convert.ToString(o.shablon);

                        var rcKind = RcType.НеОпределен;
                        // Any rcType text other than the three listed keeps RcType.НеОпределен.
                        switch ((string)Convert.ToString(o.rcType))
                        {
                            case "Incoming": rcKind = RcType.Входящий; break;
                            case "CitizenLetter": rcKind = RcType.Письмо; break;
                            case "Outgoing": rcKind = RcType.Исходящий; break;
                        }
                        // On a database version that fails the check, every group gets 0 for the
                        // electronic flag.
                        var electronic = goodSedDbVer ? Convert.ToInt32(o.eDocument) : 0;
                        var layer = Convert.ToInt32(o.layer);
                        EdDocGroupModel dg = new EdDocGroupModel(isn, due, name, pattern, isNode, rcKind, electronic, layer);
                        allDocGroups.Add(dg);
                    }
                }
                while (rslt.data.docgroupClsPg.items.Count != 0);

                foreach (var card in cardsWithRegPermission)
                {
                    var allowedDocGroups = new List<EdDocGroupModel>();
                    if (allDocGroups.Count > 0)
                    {
                        //выбираем кортежи по текущей карточке
                        var cardPerms = usrCardDocGroups.Where(x => x.CardDue == card.DCode).OrderBy(x => x.DocGroupDue.Count(y => y == '.')).ToArray();
                        //связываем кортежи с функциями
                        foreach (var kvp in cardPerms)
                        {
                            switch (kvp.Allowed)
                            {
                                case 0:
                                    // A denial removes every already collected group whose due
                                    // starts with the record's due, and continue skips the adding
                                    // step; allowed values other than 0 and 1 are ignored.
                                    allowedDocGroups.RemoveAll(x => x.DCode.StartsWith(kvp.DocGroupDue));
                                    continue;
                                case 1: break;
                                default: continue;
                            }

                            // Only entries with IsNode equal to 1 under the allowed prefix are
                            // added.
                            var dgnames = allDocGroups.Where(x => x.DCode.StartsWith(kvp.DocGroupDue) && x.IsNode == 1).ToArray();
                            foreach (var d in dgnames)
                            {
                                // Groups are matched by DCode, so overlapping allowed prefixes add
                                // each group once.
                                if (!allowedDocGroups.Any(x => x.DCode == d.DCode)) allowedDocGroups.Add(d);
                            }
                        }
                    }

                    // The card is added even when no doc group survives the rules.
                    var ccard = new CardFullModel(card.HomeCard, card);
                    if (allowedDocGroups.Any())
                    {
                        //у класса EdDocGroupModel почему-то нет конструктора повторения
                        foreach (var h in allowedDocGroups)
                        {
                            // Each card receives its own copies, so changes to one card's
                            // DocGroups do not touch allDocGroups or other cards.
                            var hf = new EdDocGroupModel(h.Isn, h.DCode, h.Name, h.Pattern, h.IsNode, h.RcKind, h.EDocument, h.Layer);
                            ccard.DocGroups.Add(hf);
                        }
                    }

                    CardsForRegistration.Add(ccard);
                }
            }
        }
    }
}
