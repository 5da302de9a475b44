using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SelleVex.Delo;
using SelleVex.Parameters;
using SelleVex.Stubs.Graf;
using SylaVia;

namespace SELLEVEX.Tests.Sed
{
    /// <summary>
    /// Стенд-ин Graf API СЭД (stubs/GrafServer) на свободном порту localhost по https; его сертификат
    /// доверенный, как был бы сертификат настоящего сервера СЭД. Свой сервер, не Delo/TestSed: тесты здесь
    /// меняют данные (отметка отправки 502 убирает РК 500 из списка к отправке)
    /// </summary>
    public sealed class GrafFixture : IDisposable
    {
        public GrafServer Server { get; }

        public GrafFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new GrafServer($"https://localhost:{port}/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GrafData"));
            Server.Start();
            Server.TrustCertificate();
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
