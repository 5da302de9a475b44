using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SelleVex.Delo;
using SelleVex.Parameters;
using SelleVex.Stubs.Graf;
using SylaVia;

namespace SELLEVEX.Tests.Sed
{
    /// <summary>
    /// Стенд-ин Graf API СЭД (stubs/GrafServer) с его данными и второй картотекой пользователя, подразделения которой нет в СЭД. Свой сервер, не общий TestSed.Server:
    /// тесты здесь меняют данные (отметка отправки 502 убирает РК 500 из списка к отправке)
    /// </summary>
    public sealed class GrafFixture : IDisposable
    {
        public GrafServer Server { get; }

        public GrafFixture()
        {
            Server = Delo.TestSed.Start(editUsers: users => ((JArray)users["userCard"]).Add(new JObject
            {
                ["isnUserCard"] = 3616, ["isnLclassif"] = 3611, ["due"] = "0.9.", ["homeCard"] = 0, ["funclist"] = "1111111111111111111111111110",
            }));
        }

        /// <summary>
        /// Подключение к СЭД, как при запуске программы: настройки СЭД (Graf, сервер, пользователь, вид доставки),
        /// Hatiko.Init по виду API из настроек (App), полная проверка подключения (NewSedDbChecker.TestConnectionAsync)
        /// </summary>
        public async Task<IDeloProvider> ConnectAsync(string password = "smdo")
        {
            var settings = SharedSettings.Current;
            settings.SedIsGrafApi = DbApi.graf;
            settings.SedDatabaseServer = Server.ServerAddress;
            settings.SedDatabaseLogin = "smdo";
            settings.SetSedDatabasePassword(password);
            settings.DeliveryKindName = "СМДО";
            if (settings.SedIsGrafApi == DbApi.graf) Hatiko.Init(DeloApiKind.Graf); else Hatiko.Init(DeloApiKind.EAPI);
            await Hatiko.CheckConnectionAsync(settings.UseOfficeIni, settings.SedDatabaseServer, settings.SedDatabaseOwner,
                settings.SedDatabaseLogin, settings.GetSedDatabasePassword());
            return Hatiko.CurrentProvider;
        }

        public void Dispose() => Server.Dispose();
    }
}
