// Только для тестов: один запущенный в процессе тестов заменитель маршрутизатора СМДО (stubs/SmdoRouter)
// над временной копией его Data; адрес и вход org1 записываются в SYSTEM_ITEMS тестовой БД ИПО.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SelleVex.MelviliaDatabase;
using SELLEVEX.Tests.Database;
using SmdoRouter;

namespace SELLEVEX.Tests.Router
{
    public static class TestRouter
    {
        private static readonly Lazy<SmdoRouterServer> _server = new Lazy<SmdoRouterServer>(() =>
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "sellevex-router-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), "*.json"))
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new SmdoRouterServer($"http://127.0.0.1:{port}/", DataFolder);
            server.Start();
            return server;
        });

        public static SmdoRouterServer Server => _server.Value;

        public static string DataFolder { get; private set; }

        /// <summary>
        /// Тестовая БД ИПО, в SYSTEM_ITEMS - адрес заменителя и вход org1
        /// </summary>
        public static void PrepareSettings()
        {
            TestDatabase.Prepare();
            OpsInDb.Main.GetSS(); // создаёт строку SYSTEM_ITEMS, если её нет
            TestDatabase.SetSystemItems(it =>
            {
                it.AisMvUrl = Server.ApiUrl;
                it.AisMvLogin = "org1";
                it.AisMvPassword = "org1-pass";
            });
        }
    }
}
