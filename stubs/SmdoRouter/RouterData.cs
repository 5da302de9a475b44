/*
 * Stand-in of the SMDO router for tests and local runs: the data files it serves.
 * The dictionaries (subscribers, administrative procedures, document types, file types) and
 * the accounts are JSON arrays in the data folder, in the shape the client parses; they are
 * read on each request, so a test may write its own files before it asks.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmdoRouter
{
    internal sealed class RouterData
    {
        public const string AccountsFile = "accounts.json";
        public const string SubscribersFile = "subscribers.json";
        public const string AdministrativeProceduresFile = "ap_smdo.json";
        public const string DocTypesFile = "doc_types.json";
        public const string FileTypesFile = "file_types.json";

        /// <summary>
        /// Чтение JSON без разбора дат: строки остаются такими, какими их дали.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static JToken Parse(string text)
        {
            return JsonConvert.DeserializeObject<JToken>(text, JsonSettings);
        }

        public RouterData(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        public T Read<T>(string fileName) where T : class
        {
            string path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
                return null;
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), JsonSettings);
        }

        public JArray ReadArray(string fileName)
        {
            return Read<JArray>(fileName) ?? new JArray();
        }

        /// <summary>
        /// Страница справочника по телу {"paging":{"page":N,"limit":L}}, страницы с 1:
        /// {"data":[...],"paging":{"page","limit","hasPrevious","hasNext"}}.
        /// </summary>
        public static JObject Page(JArray all, JObject request)
        {
            JToken paging = request["paging"];
            int? page = paging?["page"]?.Type == JTokenType.Integer ? (int)paging["page"] : (int?)null;
            int? limit = paging?["limit"]?.Type == JTokenType.Integer ? (int)paging["limit"] : (int?)null;
            if (page == null || limit == null || page < 1 || limit < 1)
                throw new BadRequestException("paging.page и paging.limit должны быть целыми числами не меньше 1");

            long skip = (long)(page.Value - 1) * limit.Value;
            var data = new JArray(all.Skip((int)Math.Min(skip, all.Count)).Take(limit.Value));
            return new JObject
            {
                ["data"] = data,
                ["paging"] = new JObject
                {
                    ["page"] = page.Value,
                    ["limit"] = limit.Value,
                    ["hasPrevious"] = page.Value > 1,
                    ["hasNext"] = skip + limit.Value < all.Count,
                },
            };
        }

        /// <summary>
        /// Имя и идентификатор организации абонента по idAbonent: из справочника абонентов по
        /// идентификатору организации НЦЭУ (действующая запись "A" впереди), иначе из справочника
        /// административных процедур по коду СМДО.
        /// </summary>
        public void FindAbonent(string idAbonent, out string name, out string orgId)
        {
            name = null;
            orgId = null;
            JToken subscriber = ReadArray(SubscribersFile)
                .Where(x => Same((string)x["organization"]?["id"], idAbonent))
                .OrderBy(x => Same((string)x["status"], "A") ? 0 : 1)
                .FirstOrDefault();
            if (subscriber != null)
            {
                JToken org = subscriber["organization"];
                name = FirstValue(org?["fullName"]) ?? FirstValue(org?["abbreviatedName"]) ?? (string)org?["egr0360_vfio"];
                orgId = (string)org?["id"];
                return;
            }
            JToken ap = ReadArray(AdministrativeProceduresFile).FirstOrDefault(x => Same((string)x["codeSMDO"], idAbonent));
            if (ap != null)
                name = (string)ap["name"];
        }

        public static bool Same(string a, string b)
        {
            return a != null && b != null && a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        private static string FirstValue(JToken names)
        {
            return (names as JObject)?.Properties().Select(p => (string)p.Value).FirstOrDefault(v => !string.IsNullOrEmpty(v));
        }
    }

    internal sealed class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message)
        {
        }
    }
}
