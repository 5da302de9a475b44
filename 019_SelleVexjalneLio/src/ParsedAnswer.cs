/*
 * Obtains and caches an access token for HTTP clients. TokenStorage keeps the token, its
 * authorization header and a local expiry time in static state shared by every caller. CheckToken
 * and CheckTokenAsync request a new token through BuildLoginRequest when none is cached or the
 * expiry has passed, then set the cached header as the client's default Authorization. Expire
 * moves the expiry into the past so that the next check fetches again. TokenResult is the
 * deserialized token response, and ParsedAnswer pairs a value with its Type.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net.Http;

namespace SelleVex.jalneLio
{
    public class ParsedAnswer
    {
        public object Data;
        public Type DataType;
    }

    
    public sealed class TokenResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("scope")]
        public string Scope { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public string ExpiresInStr { get; set; }

        /// <summary>
        /// Parses the expires_in text. A missing or non-numeric value yields 0, which puts the
        /// computed expiry 10 seconds in the past, so the next check requests a new token.
        /// </summary>
        public int ExpiresIn
        {
            get
            {
                if (Int32.TryParse(ExpiresInStr, out int res))
                    return res;
                else
                    return 0;
            }
        }
    }

    /// <summary>
    /// Класс обеспечения аутентификации
    /// </summary>
    internal static class TokenStorage
    {
        static readonly JsonSerializerSettings serializeSettings;

        static TokenStorage()
        {
            serializeSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            // Starting with an expiry one second in the past makes the first check fetch a token
            // even before ActualToken is looked at.
            TokenStorage.ExpiresIn = DateTime.Now.AddSeconds(-1);
        }

        /// <summary>
        /// Текущий токен
        /// </summary>
        public static TokenResult ActualToken { get; private set; }
        /// <summary>
        /// Текущий идентификатор безопасности
        /// </summary>
        public static string SecurityToken { get; set; }

        /// <summary>
        /// Срок действия токена
        /// </summary>
        public static DateTime ExpiresIn { get; private set; }

        /// <summary>
        /// Заголовок для авторизации запросов
        /// </summary>
        public static AuthenticationHeaderValue AuthHeaderValue { get; private set; }

        /// <summary>
        /// Проверка аутентификации, если не авторизованы, запрашивает токен
        /// </summary>
        public static void CheckToken(HttpClient client)
        {
            // A new token is fetched only when none is cached or the stored expiry has been
            // reached; otherwise the cached header is reused.
            if (TokenStorage.ActualToken == null || TokenStorage.ExpiresIn <= DateTime.Now)
            {                
                var result = GetTokenString(client);
                ActualToken = JsonConvert.DeserializeObject<TokenResult>(result, serializeSettings);
                SecurityToken = ActualToken.AccessToken;
                // With expires_in of 3600, the stored expiry becomes now plus 3590 seconds.
                TokenStorage.AuthHeaderValue = new AuthenticationHeaderValue(ActualToken.TokenType, ActualToken.AccessToken);
                //Аутентифицируемся с запасом в 10 секунд.
                ExpiresIn = DateTime.Now.AddSeconds(ActualToken.ExpiresIn - 10); 
            }

            // This runs on every call, so each client passed in receives the shared header even
            // when no renewal was needed.
            client.DefaultRequestHeaders.Authorization = TokenStorage.AuthHeaderValue;
        }

        /// <summary>
        /// Токен отвергнут сервером (401): следующая проверка запросит новый
        /// </summary>
        public static void Expire()
        {
            // ActualToken and the header are kept; only the time check is made to fail, so the
            // next CheckToken or CheckTokenAsync(client, forceFake) call renews.
            ExpiresIn = DateTime.Now.AddSeconds(-1);
        }

        /// <summary>
        /// Запрашивает токен в СМДО
        /// </summary>
        private static string GetTokenString(HttpClient client)
        {
            // Credentials come from OpsInDb.Main.ApkLoginPassPair, unlike the CheckTokenAsync
            // overload that receives them as an argument.
            var request = BuildLoginRequest(OpsInDb.Main.ApkLoginPassPair);
            TraceLogger.Instance.Write("get token", "GetTokenString");
            //Получение токена.
            var response = client.SendAsync(request).Result;
            var result = response.Content.ReadAsStringAsync().Result;

            if (response.StatusCode == System.Net.HttpStatusCode.OK) return result;
            else throw new Exception($"Невозможно получить токен, код ошибки - {response.StatusCode}");
        }

        /// <summary>
        /// Only checks that the given credential pair is accepted. The token is neither parsed nor
        /// stored, so TokenStorage state stays unchanged. A non-OK status throws.
        /// </summary>
        public static async Task CheckTokenAsync(HttpClient client, string authPair)
        {
            var request = BuildLoginRequest(authPair);
            var sendResult = await client.SendAsync(request);
            if (sendResult.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception($"Невозможно получить токен, код ошибки - {sendResult.StatusCode}");
        }
        /// <summary>
        /// Проверка аутентификации, если не авторизованы, запрашивает токен
        /// </summary>
        public static async Task CheckTokenAsync(HttpClient client, bool forceFake)
        {
            if (TokenStorage.ActualToken == null || TokenStorage.ExpiresIn <= DateTime.Now)
            {
                await UpdateTokenAsync(client);
            }

            client.DefaultRequestHeaders.Authorization = TokenStorage.AuthHeaderValue;

            // The fake package fetch is awaited only after the authorization header is set on the
            // client.
            if (forceFake) await PackageReceiver.GetFakePackagesAsync();
        }

        /// <summary>
        /// Запрашивает токен в СМДО
        /// </summary>
        private static async Task UpdateTokenAsync(HttpClient client)
        {
            var request = BuildLoginRequest(OpsInDb.Main.ApkLoginPassPair);

            //Получение токена.
            TraceLogger.Instance.Write("Получение токена...", "UpdateTokenAsync");
            // The status is checked before the body is read, so a failure throws without parsing
            // anything and leaves the previous token in place.
            var response = await client.SendAsync(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception($"Невозможно получить токен, код ошибки - {response.StatusCode}");
            TraceLogger.Instance.Write("Получение токена OK", "UpdateTokenAsync");

            var tokenJson = await response.Content.ReadAsStringAsync();
            ActualToken = JsonConvert.DeserializeObject<TokenResult>(tokenJson, serializeSettings);
            SecurityToken = ActualToken.AccessToken;
            TokenStorage.AuthHeaderValue = new AuthenticationHeaderValue(ActualToken.TokenType, ActualToken.AccessToken);
            //Аутентифицируемся с запасом в 10 секунд.
            ExpiresIn = DateTime.Now.AddSeconds(ActualToken.ExpiresIn - 10);
            // Debug.WriteLine is compiled only into DEBUG builds.
            Debug.WriteLine($"Token expires in {ExpiresIn}");
        }

        private static HttpRequestMessage BuildLoginRequest(string authPair)
        {
            // The URI is relative, so the client must have a BaseAddress. The scope and grant type
            // travel in the query string.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/token?scope=application&grant_type=client_credentials");

            // authPair is placed as-is after "Basic", so callers must pass the already encoded
            // credential string.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authPair);

            // The body is empty but is still sent with a form-urlencoded content type.
            request.Content = new StringContent(string.Empty);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return request;
        }
    }
}
