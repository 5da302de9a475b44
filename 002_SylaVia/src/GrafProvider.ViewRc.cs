/*
 * Opens a document's registration card on the web card page. A GraphQL-style query fetches the
 * card's document kind, registration card and cabinet. For the user-based view kind, the current
 * user's home card and cabinet are used instead. All values go into the fragment of the page URL.
 */
namespace SylaVia
{
    using GarbeVio;
    using System;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task ViewRcAsync(int isn, ViewRcKind vrk)
        {
            // These stay empty unless set below, for example for a kind other than 1–3, and the
            // URL then carries empty values.
            string rcKindStr = string.Empty;
            string cardDue = string.Empty;
            string cabRegIsn = string.Empty;

            // Doubled braces are literal; isn 42 yields {getDocRc(isnDoc:42){kindDoc isnCabinetReg
            // cardReg{due}}}.
            var pq0 = $"{{getDocRc(isnDoc:{isn}){{kindDoc isnCabinetReg cardReg{{due}}}}}}";
            dynamic q0 = await ExecuteDynamicAsync(pq0);

            // A null result means no card exists for this isn, so nothing is opened.
            if (q0.data.getDocRc == null)
            {
                EdMessageBox.ShowInfo("РК не найдена", "Информация");
                return;
            }

            int rcKındInt = Convert.ToInt32(q0.data.getDocRc.kindDoc);

            if (rcKındInt == 1) { rcKindStr = "INP"; }
            if (rcKındInt == 2) { rcKindStr = "LET"; }
            if (rcKındInt == 3) { rcKindStr = "OUT"; }

            if (vrk == ViewRcKind.CardAndCabFromRc)
            {
                cardDue = Convert.ToString(q0.data.getDocRc.cardReg.due);

                cabRegIsn = Convert.ToString(q0.data.getDocRc.isnCabinetReg);
            }

            if (vrk == ViewRcKind.CardAndCabFromUser)
            {
                var pq1 = "{getCurrentUserCl{userCardsPg(first:1,filter:{homeCard:{equal:{value:1}}}){items{due,userCabinetsPg(first:1,filter:{homeCabinet:{equal:{value:1}}}){items{isnCabinet}}}}}}";
                dynamic q1 = await ExecuteDynamicAsync(pq1);

                // Only the first card and its first cabinet are used; with none, both values stay
                // empty.
                foreach (var userCards in q1.data.getCurrentUserCl.userCardsPg.items)
                {
                    cardDue = Convert.ToString(userCards.due);

                    foreach (var cab in userCards.userCabinetsPg.items)
                    {
                        cabRegIsn = Convert.ToString(cab.isnCabinet);
                        break;
                    }
                    break;
                }
            }

            // For isn 42 and kind 1, the fragment begins rc_idЯ42Чkind_docЯINP.
            Process.Start($"{CoreHost.BaseUrl}WebRC/DOC_RC/DOC_RC.html#rc_idЯ{isn}Чkind_docЯ{rcKindStr}Чcard_idЯ{cardDue}Чcabinet_idЯ{cabRegIsn}");
        }
    }
}
