// Стенд-ин Graf API СЭД ("CoreHost") для тестов и локальных запусков: HTTP(S)-сервер на HttpListener.
//   POST {база}CoreHost/identity/api/login/   — вход (JSON с логином и паролем), cookie сеанса
//   POST {база}CoreHost/identity/api/logout/  — выход
//   POST {база}CoreHost/gql/query[/?card_id=..&cabinet_id=..] — запрос GraphQL ({"query":...})
//        или multipart/form-data: часть "GraphQL" с запросом и части-файлы, названные в запросе;
//        файлы выгружаются полями запроса (refFile.contents — base64, refFileEds.edsData — текст подписи)
// Данные в памяти, засеваются из папки данных (schema.json и таблицы *.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelleVex.Stubs.Graf
{
    public sealed class GrafServer : IDisposable
    {
        private const string SessionCookie = "CoreHostSession";
        private readonly HttpListener _listener = new HttpListener();
        private readonly GrafStore _store;
        private readonly Dictionary<string, JObject> _sessions = new Dictionary<string, JObject>();
        private readonly string _basePath;
        private Task _loop;

        /// <param name="prefix">Адрес прослушивания, например https://localhost:18443/ (со слэшем в конце)</param>
        /// <param name="dataFolder">Папка с schema.json и таблицами *.json</param>
        public GrafServer(string prefix, string dataFolder)
        {
            if (string.IsNullOrEmpty(prefix) || !prefix.EndsWith("/"))
                throw new ArgumentException("Адрес должен оканчиваться на '/'", nameof(prefix));
            Prefix = prefix;
            _basePath = new Uri(prefix.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath;
            _store = new GrafStore(dataFolder);
            _listener.Prefixes.Add(prefix);
        }

        public string Prefix { get; }

        /// <summary>
        /// Значение настройки сервера СЭД для программы: для https — без схемы (программа сама
        /// подставляет https://), для http — со схемой
        /// </summary>
        public string ServerAddress
        {
            get
            {
                string s = Prefix.TrimEnd('/');
                return s.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? s.Substring(8) : s;
            }
        }

        /// <summary>PEM сертификата сервера при https (его машина добавляет в доверенные), иначе null</summary>
        public string CertificatePath { get; private set; }

        /// <summary>Журнал запросов (null — не писать)</summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            var uri = new Uri(Prefix.Replace("://+", "://localhost").Replace("://*", "://localhost"));
            if (uri.Scheme == Uri.UriSchemeHttps)
                CertificatePath = LoopbackCertificate.Ensure(uri.Port);
            _listener.Start();
            _loop = Task.Run(LoopAsync);
        }

        /// <summary>
        /// Делает сертификат сервера (https) доверенным для текущего пользователя машины — так программа,
        /// которая ходит в СЭД только по https, проверяет сервер без каких-либо своих настроек
        /// </summary>
        public void TrustCertificate()
        {
            if (CertificatePath == null)
                throw new InvalidOperationException("Сертификат есть только у запущенного сервера https");
            LoopbackCertificate.Trust(CertificatePath);
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _loop?.Wait(5000);
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        /// <summary>Копия записей, которые сервер хранит (таблица по имени типа Graf)</summary>
        public JObject[] Rows(string type) => _store.Rows(type);

        private async Task LoopAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    break;
                }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext c)
        {
            HttpListenerRequest req = c.Request;
            int status;
            try
            {
                string path = req.Url.AbsolutePath;
                string rel = path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length) : path.TrimStart('/');
                rel = rel.TrimEnd('/');
                if (req.HttpMethod == "POST" && rel.Equals("CoreHost/identity/api/login", StringComparison.OrdinalIgnoreCase))
                    status = Login(c);
                else if (req.HttpMethod == "POST" && rel.Equals("CoreHost/identity/api/logout", StringComparison.OrdinalIgnoreCase))
                    status = Logout(c);
                else if (req.HttpMethod == "POST" && rel.Equals("CoreHost/gql/query", StringComparison.OrdinalIgnoreCase))
                    status = Query(c);
                else
                    status = Reply(c, 404, new JObject { ["Message"] = "Не найдено: " + req.HttpMethod + " " + path });
            }
            catch (Exception e)
            {
                status = 500;
                try
                {
                    Reply(c, 500, new JObject { ["Message"] = e.Message });
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    c.Response.Close();
                }
                catch
                {
                }
            }
            Log?.WriteLine($"{DateTime.Now:HH:mm:ss} {req.HttpMethod} {req.Url.PathAndQuery} -> {status}");
        }

        #region Вход и выход

        private int Login(HttpListenerContext c)
        {
            JObject body = ReadJson(ReadBody(c.Request)) as JObject ?? new JObject();
            string login = null, password = null;
            foreach (JProperty p in body.Properties())
            {
                string n = p.Name.ToLowerInvariant();
                if (n.Contains("pass") || n == "pwd")
                    password = (string)p.Value;
                else if (n.Contains("login") || n.Contains("user") || n.Contains("name"))
                    login = (string)p.Value;
            }
            JObject user = _store.Authenticate(login, password);
            if (user == null)
                return Reply(c, 401, new JObject { ["Message"] = "Неверное имя пользователя или пароль" });
            string sid = Guid.NewGuid().ToString("N");
            lock (_sessions)
                _sessions[sid] = user;
            c.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + sid + "; path=/; HttpOnly");
            return Reply(c, 200, new JObject { ["Message"] = "OK", ["login"] = user["login"] });
        }

        private int Logout(HttpListenerContext c)
        {
            string sid = c.Request.Cookies[SessionCookie]?.Value;
            bool removed;
            lock (_sessions)
                removed = sid != null && _sessions.Remove(sid);
            if (!removed)
                return Reply(c, 401, new JObject { ["Message"] = "Сеанс не открыт" });
            c.Response.AppendHeader("Set-Cookie", SessionCookie + "=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT");
            return Reply(c, 200, new JObject { ["Message"] = "OK" });
        }

        private JObject SessionUser(HttpListenerRequest req)
        {
            string sid = req.Cookies[SessionCookie]?.Value;
            lock (_sessions)
                return sid != null && _sessions.TryGetValue(sid, out JObject user) ? user : null;
        }

        #endregion

        #region Запросы

        private int Query(HttpListenerContext c)
        {
            HttpListenerRequest req = c.Request;
            JObject user = SessionUser(req);
            if (user == null)
                return Reply(c, 401, new JObject { ["Message"] = "Требуется вход" });
            var ctx = new GrafContext
            {
                User = user,
                UrlParams = req.QueryString,
            };
            byte[] body = ReadBody(req);
            JObject request;
            if ((req.ContentType ?? "").StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, byte[]> parts = Multipart.Parse(body, req.ContentType);
                if (!parts.TryGetValue("GraphQL", out byte[] gql))
                    return Reply(c, 400, new JObject { ["Message"] = "Нет части GraphQL" });
                parts.Remove("GraphQL");
                ctx.Uploads = parts;
                request = ReadJson(gql) as JObject;
            }
            else
                request = ReadJson(body) as JObject;
            if (request == null || request["query"]?.Type != JTokenType.String)
                return Reply(c, 400, new JObject { ["errors"] = new JArray(new JObject { ["message"] = "Тело запроса должно быть {\"query\":\"...\"}" }) });
            JObject result = _store.Execute((string)request["query"], request["variables"] as JObject, ctx);
            return Reply(c, 200, result);
        }

        #endregion

        private static byte[] ReadBody(HttpListenerRequest req)
        {
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static JToken ReadJson(byte[] data)
        {
            try
            {
                using (var reader = new JsonTextReader(new StreamReader(new MemoryStream(data), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(reader);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static int Reply(HttpListenerContext c, int status, JObject body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json; charset=utf-8";
            c.Response.ContentLength64 = data.Length;
            c.Response.OutputStream.Write(data, 0, data.Length);
            return status;
        }
    }
}
