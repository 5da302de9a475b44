// Только для тестов: один запущенный в процессе тестов стенд-ин Graf API СЭД (stubs/GrafServer) над временной
// копией его данных и подключённый к нему, как при старте программы, провайдер СЭД Hatiko (API графов).
// В копии к файлу 503 РК 500 добавлена вторая подпись (507) - CMS, выпущенная от ГосСУОК.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SelleVex.Delo;
using SelleVex.Parameters;
using SelleVex.Stubs.Graf;
using SylaVia;

namespace SELLEVEX.Tests.Delo
{
    public static class TestSed
    {
        public static readonly string OfficialSignature = Convert.ToBase64String(Crypto.SignatureInfoTests.MakeCms());

        private static readonly Lazy<GrafServer> _server = new Lazy<GrafServer>(() =>
        {
            string data = Path.Combine(Path.GetTempPath(), "sellevex-graf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GrafData"), "*.json"))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            string docs = Path.Combine(data, "documents.json");
            var json = JObject.Parse(File.ReadAllText(docs));
            ((JArray)json["refFileEds"]).Add(new JObject
            {
                ["isnRefFileEds"] = 507, ["isnRefFile"] = 503, ["isnSignKind"] = 60, ["certificateOwner"] = "Ivanov",
                ["signingDate"] = "2027-03-01T10:20:30", ["edsData"] = new JObject { ["$text"] = OfficialSignature },
            });
            File.WriteAllText(docs, json.ToString());

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new GrafServer($"https://localhost:{port}/", data);
            server.Start();
            server.TrustCertificate();
            Hatiko.Init(DeloApiKind.Graf);
            return server;
        });

        public static GrafServer Server => _server.Value;

        /// <summary>
        /// Вход в СЭД, как при проверке подключения на старте (вид доставки СМДО - из настроек)
        /// </summary>
        public static async Task ConnectAsync()
        {
            SharedSettings.Current.DeliveryKindName = "СМДО";
            await Hatiko.CheckConnectionAsync(false, Server.ServerAddress, "", "smdo", "smdo");
        }
    }
}
