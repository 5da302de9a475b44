/*
 * Small card and project helpers. They open a project page in the browser, read one arRcValue
 * field of a card, test a docgroup default value, and store the current user's home cabinet id in
 * IsnOfMainCabinetOfMainCardOfCurrentUser.
 */
using System;
using System.Net.Http;
using System.Diagnostics;
using System.Windows;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BraroRa;
using GarbeVio;
using EdModels;
using DravoLio;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task ViewPrjAsync(int isn)
        {
            // Process.Start is given a URL built from CoreHost.BaseUrl, so the page opens through
            // the system's handler for that address.
            Process.Start($"{CoreHost.BaseUrl}/Project/#rc_id={isn}");
            await Task.Delay(10);
        }

        public bool IsDeloInstalled() => true;

        public string GetRcArValue(int rcIsn, string arName)
        {
            var result = string.Empty;
            // Blocks the caller until the async version finishes; its exceptions surface wrapped
            // in an AggregateException from Wait.
            Task.Run(async () => result = await GetRcArValueAsync(rcIsn, arName)).Wait();
            return result;
        }

        public async Task<string> GetRcArValueAsync(int rcIsn, string arName)
        {
            // arName is spliced into the selection set as written, e.g. rcIsn 7 and arName x give
            // {getDocRc(isnDoc: 7){arRcValue{x}}}.
            var gql = $"{{getDocRc(isnDoc: {rcIsn}){{arRcValue{{{arName}}}}}}}";
            return await ExecuteScalarAsync<string>(gql);
        }

        public async Task<bool> IsForwardGroupSelectedForDocGroupAsync(int dgIsn)
        {
            // In string.Format the doubled braces become literals; {0} takes the page size 2000
            // and {1} takes dgIsn. Only a scalar of "1" gives true.
            const string gqlTemplate = @"{{docDefaultValuesPg(first:{0},filter:{{and:[{{isnDocgroup:{{equal:{{value:{1}}}}}}}{{defaultId:{{equal:{{value:""ISN_CARD_REG_FORWARD_W""}}}}}}]}}){{items{{value}}}}}}";
            return await ExecuteScalarAsync<string>(string.Format(gqlTemplate, 2000, dgIsn)) == "1";
        }

        public async Task GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync()
        {
            ExternalLogger.Write($"GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync ...", nameof(GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync));
            // first:1 on both pages picks a single home card and a single home cabinet.
            var gql = @"{getCurrentUserCl{userCardsPg(first:1,filter:{homeCard:{equal:{value:1}}}){items{userCabinetsPg(first:1,filter:{homeCabinet:{equal:{value:1}}}){items{isnCabinet}}}}}}";
            IsnOfMainCabinetOfMainCardOfCurrentUser = await ExecuteScalarAsync<int>(gql);
            ExternalLogger.Write($"GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync ok", nameof(GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync));
        }
    }
}
