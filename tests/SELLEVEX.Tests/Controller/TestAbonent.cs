// Только для тестов: другой абонент СМДО на заменителе маршрутизатора (свой вход): шлёт программе пакеты (как их шлёт программа-отправитель) и читает свои входящие
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using SelleVex.Dictionaries;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SELLEVEX.Tests.Router;

namespace SELLEVEX.Tests.Controller
{
    /// <summary>
    /// Another abonent of the test router. It holds its own HttpClient with a bearer token, builds
    /// SDIP envelopes addressed to the program's current organisation, sends them as packages and
    /// reads what the router has delivered to it. All calls block on their tasks through Check.
    /// </summary>
    public sealed class TestAbonent
    {
        /// <summary>
        /// Base path of the router's receiver API; creating, attaching to and sending a package all
        /// extend it.
        /// </summary>
        private const string Receiver = "receiver/1.0.0/org/SMDO~1.0.0/package";
        private readonly HttpClient _client;

        public TestAbonent(string login, string password, string smdoCode, string name)
        {
            SmdoCode = smdoCode;
            Name = name;
            _client = new HttpClient { BaseAddress = new Uri(TestRouter.Server.ApiUrl + "/") };
            // Basic credentials get a client_credentials token from the router, which then
            // replaces them as the Bearer header for every later call.
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", PairBuilder.GetApkLoginPassPair(login, password));
            var token = JObject.Parse(Check(_client.PostAsync("token?scope=application&grant_type=client_credentials", new StringContent(""))));
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
        }

        /// <summary>
        /// Each read builds a new client and fetches a new token, so tests keep it in a local
        /// variable.
        /// </summary>
        public static TestAbonent Org2 => new TestAbonent("org2", "org2-pass", "ORG0002", "Тестовая организация № 2");

        public string SmdoCode { get; }
        public string Name { get; }

        /// <summary>
        /// Пакет программе (адресат - идентификатор её организации в справочнике НЦЭУ, как его берёт программа-отправитель): регистрация, вложения по именам, отправка; возвращает packageId
        /// </summary>
        public string Send(JObject body, IDictionary<string, byte[]> attachments, string parentId = null)
        {
            // The addressee id is looked up from SharedSettings.Current.CurrentOrganizationId in
            // the loaded dictionary, so the program's settings and dictionary must be ready.
            // parentId stays null unless the package answers another one.
            var package = new JObject
            {
                ["to"] = new JArray(new JObject { ["idAbonent"] = DictionaryLogic.FindIdAbonentByOrg(SharedSettings.Current.CurrentOrganizationId), ["name"] = SharedSettings.Current.CurrentOrganizationName }),
                ["headerId"] = "SMDO~1.0.0",
                ["parentId"] = parentId,
                ["dateSent"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["body"] = body,
            };
            // Three steps: create the package and read packageId, upload each attachment as a
            // multipart field named by its key (file name key + .bin), then GET send. The keys
            // must match the referenceids in the envelope, and a failing step throws through
            // Check.
            string packageId = (string)JObject.Parse(Check(_client.PostAsync(Receiver, Json(package))))["packageId"];
            foreach (var attachment in attachments)
            {
                var form = new MultipartFormDataContent { { new ByteArrayContent(attachment.Value), attachment.Key, attachment.Key + ".bin" } };
                Check(_client.PostAsync(Receiver + "/" + packageId + "/attach", form));
            }
            Check(_client.GetAsync(Receiver + "/" + packageId + "/send"));
            return packageId;
        }

        /// <summary>
        /// Конверт документа для программы: основной документ с файлами attach1..attachN
        /// </summary>
        public JObject Document(string msgId, string regNumber, params string[] fileNames)
        {
            // msg_type 1, with the registration number dated today and the files from Transfers.
            return Envelop(msgId, 1, new JObject
            {
                ["document"] = new JObject
                {
                    ["idnumber"] = msgId, ["type"] = 0, ["kind"] = "Письмо", ["pages"] = 1, ["title"] = "О проверке получения",
                    ["regNumber"] = new JObject { ["value"] = regNumber, ["regdate"] = DateTime.Today.ToString("yyyy-MM-dd") },
                    ["docTransfer"] = Transfers(fileNames),
                }
            });
        }

        /// <summary>
        /// Конверт доп. материалов (без основного документа): одна папка с файлами attach1..attachN
        /// </summary>
        public JObject AddDocuments(string msgId, params string[] fileNames)
        {
            var folder = new JObject { ["contents"] = "Дополнение к письму", ["add_type"] = 0, ["docTransfer"] = Transfers(fileNames) };
            // msg_type 2, with one folder of files and no document part.
            return Envelop(msgId, 2, new JObject { ["addDocuments"] = new JObject { ["folder"] = new JArray(folder) } });
        }

        private static JArray Transfers(string[] fileNames)
        {
            // Files are numbered from 1. For ("письмо.pdf", "приложение.pdf"), ordernum is 1 and 2
            // and referenceid is attach1 and attach2, which are the keys Send must upload.
            return new JArray(fileNames.Select((name, i) => new JObject { ["name"] = name, ["type"] = "pdf", ["ordernum"] = i + 1, ["data"] = new JObject { ["referenceid"] = "attach" + (i + 1) } }));
        }

        /// <summary>
        /// Конверт квитанции о регистрации на документ программы (msg_id документа)
        /// </summary>
        public JObject RegistrationReceipt(string docMsgId, string docRegNumber, string incNumber)
        {
            // The receipt has a msg_id of its own and msg_type 0. The acknowledgement's msg_id is
            // the document's, ack_type is 2, and incNumber carries the number the program stores
            // for the addressee.
            return Envelop(Guid.NewGuid().ToString(), 0, new JObject
            {
                ["acknowledgement"] = new JObject
                {
                    ["msg_id"] = docMsgId, ["ack_type"] = 2,
                    ["regNumber"] = new JObject { ["value"] = docRegNumber, ["regdate"] = DateTime.Today.ToString("yyyy-MM-dd") },
                    ["incNumber"] = new JObject { ["value"] = incNumber, ["regdate"] = DateTime.Today.ToString("yyyy-MM-dd") },
                    ["ackResult"] = new JArray(new JObject { ["value"] = "Документ зарегистрирован", ["errorcode"] = 0 }),
                }
            });
        }

        private JObject Envelop(string msgId, int msgType, JObject body)
        {
            // The sender is this abonent; the receiver is read from SharedSettings when the
            // envelope is built.
            return new JObject
            {
                ["envelop"] = new JObject
                {
                    ["dtstamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["type"] = "SDIP-2.1.1", ["msg_id"] = msgId, ["subject"] = "Проверка",
                    ["header"] = new JObject
                    {
                        ["msg_type"] = msgType, ["msg_acknow"] = 2,
                        ["sender"] = new JObject { ["id"] = SmdoCode, ["name"] = Name },
                        ["receiver"] = new JArray(new JObject { ["id"] = SharedSettings.Current.CurrentOrganizationId, ["name"] = SharedSettings.Current.CurrentOrganizationName }),
                    },
                    ["body"] = body,
                }
            };
        }

        /// <summary>
        /// Все доставленные абоненту пакеты (и подтверждённые)
        /// </summary>
        public JArray Incoming()
        {
            // Only the first page of at most 100 packages is read, so any later ones would be
            // missed.
            var query = new JObject { ["page"] = 1, ["size"] = 100, ["onlyNew"] = false };
            return (JArray)JObject.Parse(Check(_client.PostAsync("sender/1.0.0/org/SMDO~1.0.0/package", Json(query))))["content"];
        }

        private static StringContent Json(JToken json) => new StringContent(json.ToString(), Encoding.UTF8, "application/json");

        private static string Check(System.Threading.Tasks.Task<HttpResponseMessage> request)
        {
            // Blocks on the task, so a transport failure surfaces wrapped in AggregateException.
            // The body is read before the status check so that the error message carries both the
            // status code and the router's text.
            var response = request.Result;
            string text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"{(int)response.StatusCode}: {text}");
            return text;
        }
    }
}
