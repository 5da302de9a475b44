// Стенд-ин Graf API СЭД для тестов и локальных запусков: описание типов (таблиц), их ключей
// и связей, читается из Data/schema.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SelleVex.Stubs.Graf
{
    /// <summary>Связь поля объекта с другой таблицей: пары local=foreign, одна запись или список</summary>
    internal sealed class GrafRelation
    {
        public string Target;
        public bool Many;
        public string[] Local;
        public string[] Foreign;

        /// <summary>Разбор записи вида "refFile*:isnDoc=isnRefDoc[,a=b]" (* — список)</summary>
        public static GrafRelation Parse(string text)
        {
            int colon = text.IndexOf(':');
            string target = text.Substring(0, colon).Trim();
            var rel = new GrafRelation { Many = target.EndsWith("*"), Target = target.TrimEnd('*') };
            var pairs = text.Substring(colon + 1).Split(',').Select(x => x.Split('=')).ToArray();
            rel.Local = pairs.Select(x => x[0].Trim()).ToArray();
            rel.Foreign = pairs.Select(x => x[1].Trim()).ToArray();
            return rel;
        }
    }

    /// <summary>Тип (таблица) Graf API</summary>
    internal sealed class GrafType
    {
        public string Name;
        /// <summary>Имя списка: корневые поля {list} и {list}Pg</summary>
        public string List;
        /// <summary>Корневое поле чтения одной записи (по умолчанию get{Name})</summary>
        public string Get;
        /// <summary>Ключ записи (новый ISN при создании)</summary>
        public string Key;
        /// <summary>Другое поле, по которому запись находится при изменении (например due)</summary>
        public string Alt;
        public JObject Defaults = new JObject();
        public Dictionary<string, string> Alias = new Dictionary<string, string>();
        public Dictionary<string, GrafRelation> Rel = new Dictionary<string, GrafRelation>();
        /// <summary>Поля с файлом и формат их выдачи: base64 или text</summary>
        public Dictionary<string, string> Files = new Dictionary<string, string>();
    }

    internal sealed class GrafSchema
    {
        public readonly Dictionary<string, GrafType> Types = new Dictionary<string, GrafType>(StringComparer.Ordinal);
        public readonly Dictionary<string, GrafType> ByList = new Dictionary<string, GrafType>(StringComparer.Ordinal);
        public readonly Dictionary<string, GrafType> ByGet = new Dictionary<string, GrafType>(StringComparer.Ordinal);

        public static GrafSchema Load(JObject source)
        {
            var schema = new GrafSchema();
            foreach (JProperty p in ((JObject)source["types"]).Properties())
            {
                var o = (JObject)p.Value;
                var t = new GrafType
                {
                    Name = p.Name,
                    List = (string)o["list"],
                    Get = (string)o["get"] ?? "get" + char.ToUpperInvariant(p.Name[0]) + p.Name.Substring(1),
                    Key = (string)o["key"],
                    Alt = (string)o["alt"],
                };
                if (o["defaults"] is JObject defaults)
                    t.Defaults = defaults;
                if (o["alias"] is JObject alias)
                    foreach (JProperty a in alias.Properties())
                        t.Alias[a.Name] = (string)a.Value;
                if (o["files"] is JObject files)
                    foreach (JProperty f in files.Properties())
                        t.Files[f.Name] = (string)f.Value;
                if (o["rel"] is JObject rel)
                    foreach (JProperty r in rel.Properties())
                        t.Rel[r.Name] = GrafRelation.Parse((string)r.Value);
                schema.Types[t.Name] = t;
                if (t.List != null)
                    schema.ByList[t.List] = t;
                schema.ByGet[t.Get] = t;
            }
            foreach (var t in schema.Types.Values)
                foreach (var r in t.Rel)
                    if (!schema.Types.ContainsKey(r.Value.Target))
                        throw new InvalidOperationException($"schema.json: связь {t.Name}.{r.Key} ведёт к неизвестному типу {r.Value.Target}");
            return schema;
        }
    }
}
