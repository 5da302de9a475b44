/*
 * Stand-in of the SMDO router for tests and local runs: accounts and tokens.
 * The accounts (login, password, idAbonent of the abonent they act for) are read from
 * accounts.json in the data folder. A token is issued for a known login/password pair given
 * as HTTP Basic; it carries the login and its expiry and is signed with the account's
 * password (HMAC-SHA256), so any instance of the stand-in with the same accounts accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace SmdoRouter
{
    internal sealed class Account
    {
        [JsonProperty("login")] public string Login { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("idAbonent")] public string IdAbonent { get; set; }
    }

    internal sealed class RouterAuth
    {
        private readonly RouterData data;

        public RouterAuth(RouterData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Счёт по заголовку "Basic base64(login:password)"; null, если пара неизвестна.
        /// </summary>
        public Account CheckBasic(string authorization)
        {
            string value = ValueOf(authorization, "Basic");
            if (value == null)
                return null;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = pair.IndexOf(':');
            if (colon < 0)
                return null;
            string login = pair.Substring(0, colon);
            string password = pair.Substring(colon + 1);
            return Accounts().FirstOrDefault(a => a.Login == login && a.Password == password);
        }

        public string IssueToken(Account account, int lifetimeSeconds)
        {
            long expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + lifetimeSeconds;
            string payload = account.Login + "|" + expires;
            return B64(Encoding.UTF8.GetBytes(payload)) + "." + B64(Sign(account, payload));
        }

        /// <summary>
        /// Счёт по заголовку "Bearer token"; null, если токен чужой, испорчен или истёк.
        /// </summary>
        public Account CheckBearer(string authorization)
        {
            string token = ValueOf(authorization, "Bearer");
            if (token == null)
                return null;
            string[] parts = token.Split('.');
            if (parts.Length != 2)
                return null;
            string payload;
            try
            {
                payload = Encoding.UTF8.GetString(UnB64(parts[0]));
            }
            catch (FormatException)
            {
                return null;
            }
            int bar = payload.LastIndexOf('|');
            if (bar < 0 || !long.TryParse(payload.Substring(bar + 1), out long expires))
                return null;
            if (expires <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return null;
            string login = payload.Substring(0, bar);
            Account account = Accounts().FirstOrDefault(a => a.Login == login);
            if (account == null || B64(Sign(account, payload)) != parts[1])
                return null;
            return account;
        }

        private List<Account> Accounts()
        {
            return data.Read<List<Account>>(RouterData.AccountsFile) ?? new List<Account>();
        }

        private static byte[] Sign(Account account, string payload)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(account.Password ?? "")))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));
        }

        private static string ValueOf(string authorization, string scheme)
        {
            if (string.IsNullOrEmpty(authorization))
                return null;
            string[] parts = authorization.Trim().Split(new[] { ' ' }, 2);
            if (parts.Length != 2 || !parts[0].Equals(scheme, StringComparison.OrdinalIgnoreCase))
                return null;
            return parts[1].Trim();
        }

        private static string B64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] UnB64(string text)
        {
            string s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }
    }
}
