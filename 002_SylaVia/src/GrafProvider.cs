/*
 * Signs in to a host, then builds the current user's available cards with their permissions and
 * optionally weights the document groups of registration cards. Login resets `_SpecificParams`,
 * sets the server fields and refreshes the cache last. Card loading replaces `_AvailableCards` as
 * a whole, and weighting reads `CardsForRegistration` and `SedListItems` only after they are
 * filled.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SylaVia {
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider {


        /// <summary>
        /// Each helper object gets this provider. `AppTag` is stored only after all of them are
        /// built.
        /// </summary>
        internal GrafProvider(AppTag appTag) {
            this.MutationsCL = new GrafMutations_CL(this);
            this.StoredProcedures = new GrafStoredProcedures(this);
            this.Vocabularies = new GrafVocabularies(this);
            this.UserLists = new GrafUserLists(this);
            this.AppTag = appTag;
        }

        public AppTag AppTag { get; }

        private string[] _values;

        /// <summary>
        /// `values` needs at least three entries. The first goes to `CoreHost.Init` and
        /// `DB_SERVER`, and the second and third go to `LoginAsync`. `Init` must run before the
        /// login, and `UpdateCacheAsync` runs last so it sees the new server state.
        /// </summary>
        private async Task LoginInternalAsync(string[] values) {

                this._SpecificParams.Clear();
                CoreHost.Init(values[0]);
                await CoreHost.LoginAsync(values[1], values[2]);
                // The "server" date comes from the local clock, not from the server.
                this._ServerToDay = DateTime.Now;
                this.DB_SERVER = values[0];
                this._IsDBVerGreaterThan15_3 = true;                
                await UpdateCacheAsync();
        }

        /// <summary>
        /// Reads `obj.data.getCurrentUserCl.userCards` through `dynamic`, so a missing member fails
        /// only at run time. A card whose `due` yields no simple card is skipped.
        /// </summary>
        private async Task GetAvailableCardsAsync(dynamic obj) {

            int cnt = obj.data.getCurrentUserCl.userCards.Count;

            var tAC = new List<CardModel>();

            for (int i = 0; i < cnt; i++) {

                var source = obj.data.getCurrentUserCl.userCards[i];

                string due = source.due;

                var sc = await GetSimpleCardAsync(due);

                if (sc == null) {
                    continue;
                }

                // The ISN, due and name come from the resolved simple card, while `homeCard` comes
                // from the source entry.
                CardModel item = new CardModel(
                    sc.Isn,
                    sc.Due,
                    sc.CardName,
                    source.homeCard);

                // Only functions flagged true are kept as granted, in the order `ParseFuncList`
                // returns them.
                var lst = ParseFuncList((string)Convert.ToString(source.funclist));

                item._permissionsG = lst.Where(x => x.Value).Select(x => x.Key).ToArray();

                // Both arrays have equal length, so index g pairs a function with its permission.
                // The slot for `_22_Отправка_по_СДС` is skipped and keeps its default value.
                item._permissions = new CardPermission[item._permissionsG.Length];

                for (int g = 0; g < item._permissions.Length; g++) {

                    if (item._permissionsG[g] == FuncList._22_Отправка_по_СДС) {
                        continue;
                    }

                    item._permissions[g] = GetPermission(item._permissionsG[g]);
                }


                tAC.Add(item);
            }

            this._AvailableCards = tAC.ToArray();
        }


        /// <summary>
        /// Each listed function maps to its own permission except `_21`, `_22` and any unlisted
        /// value, which all give `EDIT_REF_LINK`.
        /// </summary>
        public static CardPermission GetPermission(FuncList p) {

            switch (p) {
                case FuncList._01_Регистрация_документов:
                    return CardPermission.REGDOC;
                case FuncList._02_Поиск_документов:
                    return CardPermission.SEARCH;
                case FuncList._03_Редактирование_РК:
                    return CardPermission.EDITRC;
                case FuncList._04_Удаление_РК:
                    return CardPermission.DELRC;
                case FuncList._05_Пересылка_РК:
                    return CardPermission.FORWARDRC;
                case FuncList._06_Получение_отчетов:
                    return CardPermission.REPORTS;
                case FuncList._07_Переотметка_документов:
                    return CardPermission.REMARKDOC;
                case FuncList._08_Списание_документов_в_дело:
                    return CardPermission.W_DELO;
                case FuncList._09_Отметка_ознакомления:
                    return CardPermission.BROWSEDOC;
                case FuncList._10_Отправка_по_email:
                    return CardPermission.E_MAIL;
                case FuncList._11_Отметка_отправки:
                    return CardPermission.BUNDLEDOC;
                case FuncList._12_Опись_дел:
                    return CardPermission.DEPOSIT;
                case FuncList._13_Добавлять_файлы:
                    return CardPermission.ADDFILES;
                case FuncList._14_Читать_файлы:
                    return CardPermission.READFILES;
                case FuncList._15_Редактировать_файлы:
                    return CardPermission.UPDFILES;
                case FuncList._16_Удалять_файлы:
                    return CardPermission.DELFILES;
                case FuncList._17_Просмотр_поручений:
                    return CardPermission.VIEWRESOL;
                case FuncList._18_Отправка_сообщений_СЭВ:
                    return CardPermission.SEV;
                case FuncList._19_Редактирование_доп_реквизитов:
                    return CardPermission.EDIT_AR_RC_VALUE;
                case FuncList._20_Редактирование_рубрик:
                    return CardPermission.EDIT_REF_RUBRIC;
                case FuncList._21_Редактирование_связок:
                    return CardPermission.EDIT_REF_LINK;
                case FuncList._22_Отправка_по_СДС:
                    return CardPermission.EDIT_REF_LINK;
                default:
                    return CardPermission.EDIT_REF_LINK;
            }
        }

        /// <summary>
        /// Weights are set only when `SortDocGroupsBySedWeight` is on. SED items are loaded once
        /// for all card DCodes before the loop.
        /// </summary>
        private async Task GetCardsForRegAsync( ) {
            await FillCardsForRegDialogAsync( );
            if (this.SortDocGroupsBySedWeight) {
                await FillSedListItemsAsync(CardsForRegistration.Select(x => x.Card.DCode));
                foreach (var card in CardsForRegistration) {
                    var lst = SedListItems.Where(x => x.ListName == card.Card.DCode);
                    foreach (var dg in card.DocGroups) {
                        // For example, a group with `Isn` 5 on a card with `DCode` "A" takes the
                        // `ItemWeight` of the item with `ListName` "A" and `ItemIsn` 5, or 0 when
                        // there is none.
                        var item = lst.FirstOrDefault(x => x.ListName == card.Card.DCode && x.ItemIsn == dg.Isn);
                        dg.Weight = item?.ItemWeight ?? 0;
                    }
                }
            }
        }
    }
}
