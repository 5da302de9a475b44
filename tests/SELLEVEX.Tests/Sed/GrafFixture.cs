using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SelleVex.Stubs.Graf;
using SylaVia;
using Xunit;

namespace SELLEVEX.Tests.Sed
{
    /// <summary>
    /// Стенд-ин Graf API СЭД (stubs/GrafServer) на свободном порту localhost по https; его сертификат
    /// доверенный, как был бы сертификат настоящего сервера СЭД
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

        /// <summary>Провайдер Graf, как его выбирает программа, вошедший с настройками сервера СЭД</summary>
        public async Task<IDeloProvider> LoginAsync(string password = "smdo")
        {
            IDeloProvider provider = DeloProviderMgr.GetProvider(DeloApiKind.Graf, AppTag.SELLEVEX);
            await provider.LoginAsync(Server.ServerAddress, "smdo", password);
            return provider;
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>Сессия CoreHost одна на приложение (статическая): тесты СЭД идут по одному</summary>
    [CollectionDefinition("Graf")]
    public sealed class GrafCollection : ICollectionFixture<GrafFixture>
    {
    }
}
