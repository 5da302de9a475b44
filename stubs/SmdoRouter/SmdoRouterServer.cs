/*
 * Stand-in of the SMDO router for tests and local runs: the HTTP service (HttpListener).
 * Serves, under /api/, the calls the client (SelleVex.jalneLio and its callers) makes:
 * token; the dictionaries; outgoing packages (register, attach, signs, send, delete;
 * receipts are registered and sent the same way); incoming packages (list, attachment
 * download, confirm). The client's base URL is <prefix>api (no trailing slash).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmdoRouter
{
    public sealed class SmdoRouterServer : IDisposable
    {
        private const string Receiver = "receiver/1.0.0/org/SMDO~1.0.0/package";
        private const string Sender = "sender/1.0.0/org/SMDO~1.0.0/package";

        private readonly HttpListener listener = new HttpListener();
        private readonly RouterData data;
        private readonly RouterAuth auth;
        private readonly RouterStore store;
        private readonly object sync = new object();
        private readonly List<Route> routes;

        /// <param name="prefix">например http://127.0.0.1:8280/</param>
        /// <param name="dataFolder">папка со справочниками и счетами (Data)</param>
        /// <param name="persist">сохранять пакеты в dataFolder/store и читать их оттуда при запуске</param>
        public SmdoRouterServer(string prefix, string dataFolder, bool persist = false)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            data = new RouterData(dataFolder);
            auth = new RouterAuth(data);
            store = new RouterStore(persist ? Path.Combine(dataFolder, "store") : null);
            listener.Prefixes.Add(Prefix);
            routes = new List<Route>
            {
                new Route("POST", "token", Token, false),
                new Route("POST", "smdo_nsi_subscriber/1.0.0/smdo_nsi/subscriber/v1/search", c => Dictionary(c, RouterData.SubscribersFile)),
                new Route("POST", "nsi_nces_ap_smdo/1.0.0/nsi_nces/ap_smdo/v1/search", c => Dictionary(c, RouterData.AdministrativeProceduresFile)),
                new Route("GET", "smdo_nsi_doc_type/1.0.0/smdo_nsi/doc_type/v1/x-actual", c => Json(200, data.ReadArray(RouterData.DocTypesFile))),
                new Route("GET", "smdo_nsi_file_type/1.0.0/smdo_nsi/file_type/v1/x-actual", c => Json(200, data.ReadArray(RouterData.FileTypesFile))),
                new Route("POST", Receiver, Register),
                new Route("POST", Receiver + "/*/attach", Attach),
                new Route("PUT", Receiver + "/*/attach/*/signs", Signs),
                new Route("GET", Receiver + "/*/send", Send),
                new Route("DELETE", Receiver + "/*", Delete),
                new Route("POST", Sender, Incoming),
                new Route("GET", Sender + "/confirm/*", Confirm),
                new Route("GET", Sender + "/*/attach/*", Download),
            };
        }

        public string Prefix { get; }

        /// <summary>
        /// Базовый адрес для SYSTEM_ITEMS.AIS_MV_URL.
        /// </summary>
        public string ApiUrl => Prefix + "api";

        /// <summary>
        /// Срок жизни токена, с (expires_in).
        /// </summary>
        public int TokenLifetimeSeconds { get; set; } = 3600;

        /// <summary>
        /// Журнал запросов (по строке на запрос); null — без журнала.
        /// </summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptLoopAsync);
        }

        public void Stop()
        {
            if (listener.IsListening)
                listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        #region HTTP

        private async Task AcceptLoopAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    break;
                }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Reply reply;
            try
            {
                reply = Dispatch(request);
            }
            catch (BadRequestException ex)
            {
                reply = Fault(400, "Bad request", ex.Message);
            }
            catch (JsonException ex)
            {
                reply = Fault(400, "Bad request", "JSON: " + ex.Message);
            }
            catch (Exception ex)
            {
                reply = Fault(500, "Internal error", ex.ToString());
            }

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                if (reply.Body != null)
                {
                    response.ContentType = reply.ContentType;
                    response.ContentLength64 = reply.Body.Length;
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Log?.WriteLine("response not written: " + ex.Message);
            }
            Log?.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> {reply.Status}");
        }

        private Reply Dispatch(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith("/api/"))
                return Fault(404, "Not found", "Нет ресурса " + path);
            string[] segments = path.Substring("/api/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();

            bool pathKnown = false;
            foreach (Route route in routes)
            {
                if (!route.Match(segments, out string[] values))
                    continue;
                pathKnown = true;
                if (route.Method != request.HttpMethod)
                    continue;

                var call = new Call { Request = request, Values = values, Body = ReadBody(request) };
                if (route.NeedsToken)
                {
                    call.Account = auth.CheckBearer(request.Headers["Authorization"]);
                    if (call.Account == null)
                        return Fault(401, "Unauthorized", "Токен не задан, неверен или истёк");
                }
                return route.Handler(call);
            }
            return pathKnown
                ? Fault(405, "Method not allowed", request.HttpMethod + " " + path)
                : Fault(404, "Not found", "Нет ресурса " + path);
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var ms = new MemoryStream())
            {
                if (request.HasEntityBody)
                    request.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static Reply Json(int status, JToken json)
        {
            return new Reply(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        /// <summary>
        /// Ошибка в виде {"fault":{"code","message","description"}} (её разбирает ErrorsParser клиента).
        /// </summary>
        private static Reply Fault(int status, string message, string description)
        {
            return Json(status, new JObject
            {
                ["fault"] = new JObject { ["code"] = status, ["message"] = message, ["description"] = description },
            });
        }

        private static JObject BodyObject(Call call)
        {
            JObject json = RouterData.Parse(Encoding.UTF8.GetString(call.Body)) as JObject;
            if (json == null)
                throw new BadRequestException("Ожидается объект JSON");
            return json;
        }

        #endregion

        #region Токен и справочники

        private Reply Token(Call call)
        {
            if (call.Request.QueryString["grant_type"] != "client_credentials")
                return Json(400, new JObject { ["error"] = "unsupported_grant_type" });
            Account account = auth.CheckBasic(call.Request.Headers["Authorization"]);
            if (account == null)
                return Fault(401, "Unauthorized", "Неверный идентификатор или код доступа");
            return Json(200, new JObject
            {
                ["access_token"] = auth.IssueToken(account, TokenLifetimeSeconds),
                ["token_type"] = "Bearer",
                ["expires_in"] = TokenLifetimeSeconds,
                ["scope"] = call.Request.QueryString["scope"] ?? "application",
            });
        }

        private Reply Dictionary(Call call, string file)
        {
            return Json(200, RouterData.Page(data.ReadArray(file), BodyObject(call)));
        }

        #endregion

        #region Исходящие пакеты (receiver)

        /// <summary>
        /// Регистрация пакета (документа или квитанции). Новый → 200 с назначенным packageId;
        /// тот же msg_id от того же отправителя ещё раз → 201 с уже зарегистрированным пакетом.
        /// </summary>
        private Reply Register(Call call)
        {
            JObject json = BodyObject(call);
            var to = json["to"] as JArray;
            if (to == null || to.Count == 0 || to.Any(x => string.IsNullOrEmpty((string)x["idAbonent"])))
                return Fault(400, "Bad request", "Не заданы адресаты (to[].idAbonent)");
            if (!(json["body"] is JObject body))
                return Fault(400, "Bad request", "Не задано тело пакета (body)");
            string msgId = (string)body.SelectToken("envelop.msg_id");

            lock (sync)
            {
                StoredPackage repeated = msgId == null ? null : store.Packages.FirstOrDefault(p => p.MsgId == msgId && RouterData.Same(p.Sender, call.Account.IdAbonent));
                if (repeated != null)
                    return Json(201, RouterStore.OutPackageJson(repeated));

                var package = new StoredPackage
                {
                    Id = Guid.NewGuid().ToString(),
                    Sender = call.Account.IdAbonent,
                    To = to,
                    HeaderId = (string)json["headerId"],
                    ParentId = (string)json["parentId"],
                    DateSent = (string)json["dateSent"],
                    Body = body,
                    AdditionalProperties = json["additionalProperties"],
                    MsgId = msgId,
                    Registered = DateTime.UtcNow,
                };
                store.Packages.Add(package);
                store.Save();
                return Json(200, RouterStore.OutPackageJson(package));
            }
        }

        /// <summary>
        /// Вложение к неотправленному пакету (multipart, имя части = имя вложения) → 200 {"id",...}.
        /// Вложение с тем же именем заменяет прежнее.
        /// </summary>
        private Reply Attach(Call call)
        {
            string boundary = Multipart.GetBoundary(call.Request.ContentType);
            if (boundary == null)
                return Fault(400, "Bad request", "Ожидается multipart/form-data");
            Multipart.Part part = Multipart.Parse(call.Body, boundary).FirstOrDefault(p => !string.IsNullOrEmpty(p.Name));
            if (part == null)
                return Fault(400, "Bad request", "Нет части с именем вложения");

            lock (sync)
            {
                StoredPackage package = OwnPackage(call, call.Values[0], out Reply error);
                if (package == null)
                    return error;
                var attachment = new StoredAttachment
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = part.Name,
                    FileName = part.FileName,
                    Size = part.Content.Length,
                    Content = part.Content,
                };
                package.Attachments.RemoveAll(a => a.Name.Equals(part.Name, StringComparison.OrdinalIgnoreCase));
                package.Attachments.Add(attachment);
                store.Save(attachment);
                return Json(200, RouterStore.OutAttachmentJson(attachment));
            }
        }

        /// <summary>
        /// Подписи к вложению: массив [{"data","keyId","signer","signtime","operationType","origSignature"}];
        /// добавляются к прежним (такая же data повторно не добавляется) → 200 OutAttachment.
        /// </summary>
        private Reply Signs(Call call)
        {
            var signs = RouterData.Parse(Encoding.UTF8.GetString(call.Body)) as JArray;
            if (signs == null || signs.Any(s => !(s is JObject) || string.IsNullOrEmpty((string)s["data"])))
                return Fault(400, "Bad request", "Ожидается массив подписей с непустым data");

            lock (sync)
            {
                StoredPackage package = OwnPackage(call, call.Values[0], out Reply error);
                if (package == null)
                    return error;
                StoredAttachment attachment = package.Attachments.FirstOrDefault(a => a.Id == call.Values[1]);
                if (attachment == null)
                    return Fault(404, "Not found", "Нет вложения " + call.Values[1] + " в пакете " + package.Id);
                foreach (JObject sign in signs.Cast<JObject>())
                    if (!attachment.Signs.Any(s => (string)s["data"] == (string)sign["data"]))
                        attachment.Signs.Add(sign);
                attachment.EdsStamp = DateTime.UtcNow;
                store.Save();
                return Json(200, RouterStore.OutAttachmentJson(attachment));
            }
        }

        /// <summary>
        /// Отправка: пакет кладётся во входящие каждого адресата (to[].idAbonent) → 200;
        /// уже отправленный → 201 без повторной доставки.
        /// </summary>
        private Reply Send(Call call)
        {
            lock (sync)
            {
                StoredPackage package = FindOwn(call, call.Values[0]);
                if (package == null)
                    return Fault(404, "Not found", "Нет пакета " + call.Values[0]);
                if (package.Sent.HasValue)
                    return Json(201, RouterStore.OutPackageJson(package));

                package.Sent = DateTime.UtcNow;
                foreach (var addressee in package.To.GroupBy(x => ((string)x["idAbonent"]).ToUpperInvariant()).Select(g => g.First()))
                {
                    store.Deliveries.Add(new Delivery
                    {
                        ConfirmId = Guid.NewGuid().ToString(),
                        PackageId = package.Id,
                        IdAbonent = (string)addressee["idAbonent"],
                        Name = (string)addressee["name"],
                        DateIn = package.Sent.Value,
                    });
                }
                store.Save();
                return Json(200, RouterStore.OutPackageJson(package));
            }
        }

        /// <summary>
        /// Удаление неотправленного пакета (заявки) → 204; отправленный не удаляется (400).
        /// </summary>
        private Reply Delete(Call call)
        {
            lock (sync)
            {
                StoredPackage package = OwnPackage(call, call.Values[0], out Reply error);
                if (package == null)
                    return error;
                store.Packages.Remove(package);
                store.Save();
                return new Reply(204, null, null);
            }
        }

        private StoredPackage FindOwn(Call call, string packageId)
        {
            return store.Packages.FirstOrDefault(p => p.Id == packageId && RouterData.Same(p.Sender, call.Account.IdAbonent));
        }

        /// <summary>
        /// Свой неотправленный пакет; иначе null и ответ 404 / 400.
        /// </summary>
        private StoredPackage OwnPackage(Call call, string packageId, out Reply error)
        {
            error = null;
            StoredPackage package = FindOwn(call, packageId);
            if (package == null)
                error = Fault(404, "Not found", "Нет пакета " + packageId);
            else if (package.Sent.HasValue)
                error = Fault(400, "Bad request", "Пакет " + packageId + " уже отправлен");
            return error == null ? package : null;
        }

        #endregion

        #region Входящие пакеты (sender)

        /// <summary>
        /// Входящие абонента по {"page","size","onlyNew","dateExec"} (страницы с 1; onlyNew —
        /// неподтверждённые; dateExec — поступившие не раньше) → IncomePackagesContainer.
        /// </summary>
        private Reply Incoming(Call call)
        {
            JObject json = BodyObject(call);
            if (json["page"]?.Type != JTokenType.Integer || json["size"]?.Type != JTokenType.Integer || (int)json["page"] < 1 || (int)json["size"] < 1)
                throw new BadRequestException("page и size должны быть целыми числами не меньше 1");
            int page = (int)json["page"];
            int size = (int)json["size"];
            bool onlyNew = json["onlyNew"]?.Type == JTokenType.Boolean && (bool)json["onlyNew"];
            DateTime? from = null;
            string dateExec = (string)json["dateExec"];
            if (!string.IsNullOrEmpty(dateExec))
            {
                if (!DateTime.TryParse(dateExec, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out DateTime parsed)
                    && !DateTime.TryParse(dateExec, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out parsed))
                    throw new BadRequestException("dateExec не читается как дата: " + dateExec);
                from = parsed;
            }

            lock (sync)
            {
                List<Delivery> selected = store.Deliveries
                    .Where(d => RouterData.Same(d.IdAbonent, call.Account.IdAbonent))
                    .Where(d => !onlyNew || !d.Confirmed)
                    .Where(d => from == null || d.DateIn >= from.Value)
                    .OrderBy(d => d.DateIn)
                    .ToList();
                long skip = (long)(page - 1) * size;
                List<Delivery> onPage = selected.Skip((int)Math.Min(skip, selected.Count)).Take(size).ToList();

                var content = new JArray();
                foreach (Delivery d in onPage)
                {
                    StoredPackage p = store.Packages.First(x => x.Id == d.PackageId);
                    content.Add(RouterStore.IncomePackageJson(p, d, Abonent(p.Sender, null), Abonent(d.IdAbonent, d.Name)));
                }
                return Json(200, new JObject
                {
                    ["number"] = page,
                    ["size"] = size,
                    ["numberOfElements"] = onPage.Count,
                    ["hasNext"] = skip + size < selected.Count,
                    ["content"] = content,
                });
            }
        }

        private JObject Abonent(string idAbonent, string givenName)
        {
            data.FindAbonent(idAbonent, out string name, out string orgId);
            var json = new JObject { ["idAbonent"] = idAbonent, ["name"] = givenName ?? name };
            if (orgId != null)
                json["orgId"] = orgId;
            return json;
        }

        /// <summary>
        /// Вложение пакета, доставленного вызывающему абоненту → 200 (байты файла).
        /// </summary>
        private Reply Download(Call call)
        {
            lock (sync)
            {
                bool delivered = store.Deliveries.Any(d => d.PackageId == call.Values[0] && RouterData.Same(d.IdAbonent, call.Account.IdAbonent));
                StoredAttachment attachment = !delivered ? null : store.Packages
                    .First(p => p.Id == call.Values[0]).Attachments.FirstOrDefault(a => a.Id == call.Values[1]);
                if (attachment == null)
                    return Fault(404, "Not found", "Нет вложения " + call.Values[1] + " во входящем пакете " + call.Values[0]);
                return new Reply(200, "application/octet-stream", attachment.Content);
            }
        }

        /// <summary>
        /// Подтверждение получения по confirmId своей доставки → 204 (повторно — тоже 204).
        /// </summary>
        private Reply Confirm(Call call)
        {
            lock (sync)
            {
                Delivery delivery = store.Deliveries.FirstOrDefault(d => d.ConfirmId == call.Values[0] && RouterData.Same(d.IdAbonent, call.Account.IdAbonent));
                if (delivery == null)
                    return Fault(404, "Not found", "Нет доставки с confirmId " + call.Values[0]);
                delivery.Confirmed = true;
                store.Save();
                return new Reply(204, null, null);
            }
        }

        #endregion

        #region Маршруты

        private sealed class Call
        {
            public HttpListenerRequest Request;
            public string[] Values;
            public byte[] Body;
            public Account Account;
        }

        private sealed class Reply
        {
            public Reply(int status, string contentType, byte[] body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public int Status { get; }
            public string ContentType { get; }
            public byte[] Body { get; }
        }

        private sealed class Route
        {
            private readonly string[] pattern;

            public Route(string method, string pattern, Func<Call, Reply> handler, bool needsToken = true)
            {
                Method = method;
                this.pattern = pattern.Split('/');
                Handler = handler;
                NeedsToken = needsToken;
            }

            public string Method { get; }
            public Func<Call, Reply> Handler { get; }
            public bool NeedsToken { get; }

            /// <summary>
            /// Совпадение сегментов пути с шаблоном ("*" — любой непустой сегмент).
            /// </summary>
            public bool Match(string[] segments, out string[] values)
            {
                values = null;
                if (segments.Length != pattern.Length)
                    return false;
                var found = new List<string>();
                for (int i = 0; i < pattern.Length; i++)
                {
                    if (pattern[i] == "*" && segments[i].Length > 0)
                        found.Add(segments[i]);
                    else if (pattern[i] != segments[i])
                        return false;
                }
                values = found.ToArray();
                return true;
            }
        }

        #endregion
    }
}
