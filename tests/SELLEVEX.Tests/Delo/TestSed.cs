// Только для тестов: стенд-ин Graf API СЭД (stubs/GrafServer), запущенный в процессе тестов над временной копией его данных,
// и подключённый к нему, как при старте программы, провайдер СЭД Hatiko (API графов).
// В копии общего сервера (Server) к файлу 503 РК 500 добавлена вторая подпись (507) - CMS, выпущенная от ГосСУОК; без адресатов СМДО
// добавлены РК 510 (заполнен реквизит SMDO_DOCPARENT) и 520 (связка "Дополнение к" с РК 500).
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
            var server = Start(documents =>
            {
                AddOfficialSignature(documents);
                ((JArray)documents["docRc"]).Add(Rc(510, "2"));
                ((JArray)documents["docRc"]).Add(Rc(520, "3"));
                documents["arRcValue"] = new JArray(new JObject { ["isnRc"] = 510, ["smdoDocparent"] = "0|ORG-0002|7|2024-05-02|777|m1|m0" });
                documents["refLink"] = new JArray(new JObject
                {
                    ["isnRefLink"] = 521, ["isnRefDoc"] = 520, ["isnLinkedDoc"] = 500, ["isnCllink"] = 50, ["kindLinkedDoc"] = 3,
                });
            });
            Hatiko.Init(DeloApiKind.Graf);
            return server;
        });

        private static JObject Rc(int isn, string number) => new JObject
        {
            ["isnDoc"] = isn, ["kindDoc"] = 3, ["dueDocgroup"] = "0.12.", ["isnCardReg"] = 4, ["freeNum"] = number,
            ["docDate"] = "2024-05-06T00:00:00", ["annotat"] = "РК " + number, ["securlevel"] = 1,
        };

        public static GrafServer Server => _server.Value;

        /// <summary>
        /// Стенд-ин на свободном порту localhost по https над своей копией данных (правки - в её documents.json, classifiers.json и users.json);
        /// его сертификат доверенный, как был бы сертификат настоящего сервера СЭД
        /// </summary>
        public static GrafServer Start(Action<JObject> editDocuments = null, Action<JObject> editClassifiers = null, Action<JObject> editUsers = null)
        {
            string data = Path.Combine(Path.GetTempPath(), "sellevex-graf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GrafData"), "*.json"))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            Edit(Path.Combine(data, "documents.json"), editDocuments);
            Edit(Path.Combine(data, "classifiers.json"), editClassifiers);
            Edit(Path.Combine(data, "users.json"), editUsers);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new GrafServer($"https://localhost:{port}/", data);
            server.Start();
            server.TrustCertificate();
            return server;
        }

        private static void Edit(string file, Action<JObject> edit)
        {
            if (edit == null) return;
            var json = JObject.Parse(File.ReadAllText(file));
            edit(json);
            File.WriteAllText(file, json.ToString());
        }

        /// <summary>
        /// Вторая подпись (507) файла 503 РК 500 - CMS, выпущенная от ГосСУОК (в пакет идут только такие)
        /// </summary>
        public static void AddOfficialSignature(JObject documents)
        {
            ((JArray)documents["refFileEds"]).Add(new JObject
            {
                ["isnRefFileEds"] = 507, ["isnRefFile"] = 503, ["isnSignKind"] = 60, ["certificateOwner"] = "Ivanov",
                ["signingDate"] = "2027-03-01T10:20:30", ["edsData"] = new JObject { ["$text"] = OfficialSignature },
            });
        }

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
