/*
 * Connects the current user to the document system and shows the result. One request fetches the
 * user's profile and cards. The home card is looked up, and the connection details are stored. The
 * database version is then read. The same response is passed to the step-by-step cache refresh.
 * Last, a success message lists the cards that allow the "_22_Отправка_по_СДС" function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EdModels;
using BraroRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task UpdateCacheAsync()
        {
            ExternalLogger.Write("UpdateCacheAsync ...", "UpdateCacheAsync");

            string lcJson = "{getCurrentUserCl{isnLclassif classifName surnamePatron note userCards{isnLclassif due homeCard funclist homeCard}}}";
            dynamic data = await ExecuteDynamicAsync(lcJson);

            string isn = data.data.getCurrentUserCl.isnLclassif;
            string classifName = data.data.getCurrentUserCl.classifName;
            string surnamePatron = data.data.getCurrentUserCl.surnamePatron;
            string note = data.data.getCurrentUserCl.note;

            // Cards are fetched one at a time in response order, and only until the first home
            // card. Cards after it are never loaded, and if no card has homeCard "1",
            // visAllsbCursor stays null.
            int visAllsbCount = data.data.getCurrentUserCl.userCards.Count;
            SimpleCard visAllsbCursor = null;
            for (int k = 0; k < visAllsbCount; k++)
            {
                dynamic user_card = data.data.getCurrentUserCl.userCards[k];
                string due = (string)user_card.due;
                SimpleCard ord_card = await GetSimpleCardAsync(due);
                if(user_card.homeCard == "1")
                {
                    visAllsbCursor = ord_card;
                    break;
                }
            }

            // DB_SERVER and DB_OWNER are passed through as they stand. Only the user fields come
            // from the response above.
            SetConnectedAs(isn, classifName, surnamePatron, note, DB_SERVER, DB_OWNER);

            string db_ver = await GetDeloDbVersionAsync();
            DB_VERSION = db_ver;

            // Runs the refresh steps with the same dynamic response. That call awaits its own
            // calls in sequence and sets DB_VERSION again at its end.
            await UpdateCacheAsync(data);

            // Reads _AvailableCards only after the refresh above has finished. Each name gets a
            // leading tab so the list prints indented in the message.
            List<string> card_names = _AvailableCards
                .Where(a => a.PermissionsG.Contains(FuncList._22_Отправка_по_СДС))
                .Select(a => "\t" + a.Name)
                .ToList();

            // The null-conditional passes a null card name when no home card was found.
            ShowSuccessConnectionMessage(AppTag, "Подключение к СЭД", classifName, surnamePatron, note, visAllsbCursor?.CardName, card_names);

            ExternalLogger.Write("UpdateCacheAsync ok", "UpdateCacheAsync");
        }

    }
}
