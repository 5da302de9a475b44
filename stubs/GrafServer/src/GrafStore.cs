// Стенд-ин Graf API СЭД для тестов и локальных запусков: данные в памяти (засеваются из Data/*.json)
// и выполнение запросов и мутаций GraphQL над ними: списки {list}Pg с фильтрами, страницами и
// сортировкой, get{Type}, связи объектов, create/update/delete{Type} с вложенными операциями,
// buildDocRc, writeProt. Файлы хранятся отдельно: поле с файлом (contents, edsData) отдаётся в формате
// из schema.json (files: base64 или text), в мутациях multipart его значение — имя части с файлом.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelleVex.Stubs.Graf
{
    /// <summary>Обстановка одного запроса</summary>
    internal sealed class GrafContext
    {
        /// <summary>Запись userCl вошедшего пользователя</summary>
        public JObject User;
        /// <summary>Файлы запроса multipart по имени части</summary>
        public Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        /// <summary>Параметры url (card_id, cabinet_id)</summary>
        public NameValueCollection UrlParams = new NameValueCollection();
    }

    /// <summary>Отказ мутации: уходит клиенту как success:false с message</summary>
    internal sealed class MutationFailure : Exception
    {
        public MutationFailure(string message) : base(message) { }
    }

    internal sealed class GrafStore
    {
        private const int DefaultPageSize = 50;
        private const string BlobPrefix = "blob:";
        private static readonly Regex MutationName = new Regex("^(create|update|delete)([A-Z].*)$");
        private static readonly Regex NestedOpName = new Regex("^(create|update|delete|attach|detach)[A-Z]");
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd",
            "MM.dd.yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss", "MM.dd.yyyy", "MM/dd/yyyy",
        };

        public readonly object Sync = new object();
        public readonly GrafSchema Schema;
        private readonly Dictionary<string, List<JObject>> _tables = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, byte[]> _blobs = new Dictionary<string, byte[]>();
        private long _nextIsn = 1000;
        private DateTime _lastStamp = DateTime.MinValue;

        public GrafStore(string dataFolder)
        {
            Schema = GrafSchema.Load(ReadJson(Path.Combine(dataFolder, "schema.json")));
            foreach (var t in Schema.Types.Values)
                _tables[t.Name] = new List<JObject>();
            foreach (string file in Directory.GetFiles(dataFolder, "*.json").OrderBy(x => x, StringComparer.Ordinal))
            {
                if (Path.GetFileName(file).Equals("schema.json", StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (JProperty p in ReadJson(file).Properties())
                {
                    if (p.Name.StartsWith("_"))
                        continue;
                    if (!Schema.Types.ContainsKey(p.Name))
                        throw new InvalidOperationException($"{Path.GetFileName(file)}: неизвестный тип {p.Name}");
                    foreach (JObject row in (JArray)p.Value)
                        Seed(Schema.Types[p.Name], row);
                }
            }
        }

        #region Данные

        private static JObject ReadJson(string path)
        {
            using (var reader = new JsonTextReader(new StreamReader(path, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        /// <summary>Запись из файла данных: содержимое файлов ({"$text"} или {"$base64"}) уходит в хранилище</summary>
        private void Seed(GrafType type, JObject row)
        {
            foreach (JProperty p in row.Properties().ToList())
            {
                if (p.Value is JObject marker && (marker["$text"] != null || marker["$base64"] != null))
                {
                    byte[] data = marker["$text"] != null
                        ? Encoding.UTF8.GetBytes((string)marker["$text"])
                        : Convert.FromBase64String((string)marker["$base64"]);
                    p.Value = AddBlob(data);
                    if (type.Name == "refFile" && IsNull(row["filesize"]))
                        row["filesize"] = data.Length;
                }
            }
            foreach (JProperty d in type.Defaults.Properties())
                if (!row.ContainsKey(d.Name))
                    row[d.Name] = d.Value.DeepClone();
            if (type.Key != null && row[type.Key]?.Type == JTokenType.Integer)
                _nextIsn = Math.Max(_nextIsn, (long)row[type.Key] + 1);
            _tables[type.Name].Add(row);
        }

        private List<JObject> Table(string type) => _tables[type];

        private long NextIsn() => _nextIsn++;

        private string AddBlob(byte[] data)
        {
            string id = "f" + (_blobs.Count + 1);
            _blobs[id] = data;
            return BlobPrefix + id;
        }

        /// <summary>Копия записей типа (для проверок в тестах)</summary>
        public JObject[] Rows(string type)
        {
            lock (Sync)
                return Table(type).Select(x => (JObject)x.DeepClone()).ToArray();
        }

        /// <summary>Пользователь по логину и паролю (null — неверные)</summary>
        public JObject Authenticate(string login, string password)
        {
            lock (Sync)
                return Table("userCl").FirstOrDefault(x =>
                    string.Equals((string)x["login"], login, StringComparison.OrdinalIgnoreCase) && (string)x["password"] == password);
        }

        /// <summary>Отметка времени: строго возрастает, чтобы порядок по insDate был однозначен</summary>
        private string Stamp()
        {
            DateTime now = DateTime.Now;
            if (now <= _lastStamp)
                now = _lastStamp.AddMilliseconds(1);
            _lastStamp = now;
            return now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Выполнение

        public JObject Execute(string query, JObject variables, GrafContext ctx)
        {
            var result = new JObject();
            var errors = new JArray();
            lock (Sync)
            {
                GqlOperation op;
                try
                {
                    op = GqlParser.Parse(query, variables);
                }
                catch (GqlException e)
                {
                    errors.Add(new JObject { ["message"] = e.Message });
                    return new JObject { ["errors"] = errors };
                }
                var data = new JObject();
                foreach (GqlField f in op.Selections)
                {
                    try
                    {
                        data[f.Key] = op.Kind == "mutation" ? Mutate(f, ctx) : ResolveRoot(f, ctx);
                    }
                    catch (GqlException e)
                    {
                        data[f.Key] = null;
                        errors.Add(new JObject { ["message"] = e.Message, ["path"] = new JArray(f.Key) });
                    }
                }
                result["data"] = data;
            }
            if (errors.Count > 0)
                result["errors"] = errors;
            return result;
        }

        private JToken ResolveRoot(GqlField f, GrafContext ctx)
        {
            switch (f.Name)
            {
                case "__typename":
                    return "Query";
                case "getCurrentUserCl":
                    return Project(ctx.User, Schema.Types["userCl"], f, ctx);
                case "buildDocRc":
                    return ProjectLoose(BuildDocRc(f.Args), f);
            }
            if (Schema.ByList.TryGetValue(f.Name, out GrafType listType))
                return new JArray(Table(listType.Name).Where(r => Match(r, listType, f.Args["filter"]))
                    .Select(r => Project(r, listType, f, ctx)));
            if (f.Name.EndsWith("Pg") && Schema.ByList.TryGetValue(f.Name.Substring(0, f.Name.Length - 2), out GrafType pgType))
                return Page(Table(pgType.Name), pgType, f, ctx);
            if (Schema.ByGet.TryGetValue(f.Name, out GrafType getType))
            {
                if (!f.Args.HasValues)
                    throw new GqlException($"Поле '{f.Name}' требует аргументов");
                JObject row = Table(getType.Name).FirstOrDefault(r => f.Args.Properties().All(a =>
                    !r.ContainsKey(a.Name) || Compare(r[a.Name], a.Value) == 0));
                return row == null ? null : Project(row, getType, f, ctx);
            }
            throw new GqlException($"Поле '{f.Name}' отсутствует в типе Query");
        }

        /// <summary>Страница списка: filter, orderby, after (номер последней прочитанной записи), first</summary>
        private JObject Page(IEnumerable<JObject> rows, GrafType type, GqlField f, GrafContext ctx)
        {
            if (f.Selections == null)
                throw new GqlException($"Поле '{f.Name}' требует выборки");
            List<JObject> list = rows.Where(r => Match(r, type, f.Args["filter"])).ToList();
            list = Order(list, type, f.Args["orderby"] ?? f.Args["order"]);
            int skip = 0;
            if (!IsNull(f.Args["after"]))
                skip = Math.Max(0, ToInt(f.Args["after"], "after") + 1);
            int take = IsNull(f.Args["first"]) ? DefaultPageSize : ToInt(f.Args["first"], "first");
            var page = new JObject();
            foreach (GqlField s in f.Selections)
            {
                switch (s.Name)
                {
                    case "totalCount":
                        page[s.Key] = list.Count;
                        break;
                    case "items":
                        page[s.Key] = new JArray(list.Skip(skip).Take(take).Select(r => Project(r, type, s, ctx)));
                        break;
                    case "pageInfo":
                        page[s.Key] = ProjectLoose(new JObject
                        {
                            ["hasNextPage"] = skip + take < list.Count,
                            ["hasPreviousPage"] = skip > 0,
                        }, s);
                        break;
                    case "__typename":
                        page[s.Key] = type.Name + "Page";
                        break;
                    default:
                        throw new GqlException($"Поле '{s.Name}' отсутствует в странице списка");
                }
            }
            return page;
        }

        private List<JObject> Order(List<JObject> list, GrafType type, JToken order)
        {
            if (IsNull(order))
                return list;
            var keys = (order as JArray ?? new JArray(order)).OfType<JObject>().SelectMany(x => x.Properties())
                .Select(p => new { p.Name, Desc = string.Equals((string)p.Value, "Desc", StringComparison.OrdinalIgnoreCase) }).ToList();
            var sorted = list.ToList();
            sorted.Sort((a, b) =>
            {
                foreach (var k in keys)
                {
                    int c = Compare(GetValue(a, type, k.Name), GetValue(b, type, k.Name)) ?? 0;
                    if (c != 0)
                        return k.Desc ? -c : c;
                }
                return list.IndexOf(a).CompareTo(list.IndexOf(b));
            });
            return sorted;
        }

        #endregion

        #region Выборка полей

        private JObject Project(JObject row, GrafType type, GqlField f, GrafContext ctx)
        {
            if (f.Selections == null)
                throw new GqlException($"Поле '{f.Name}' требует выборки");
            var o = new JObject();
            foreach (GqlField s in f.Selections)
                o[s.Key] = ResolveField(row, type, s, ctx);
            return o;
        }

        private JToken ResolveField(JObject row, GrafType type, GqlField s, GrafContext ctx)
        {
            if (s.Name == "__typename")
                return type.Name;
            if (type.Rel.TryGetValue(s.Name, out GrafRelation rel))
            {
                GrafType target = Schema.Types[rel.Target];
                IEnumerable<JObject> related = Related(row, rel).Where(r => Match(r, target, s.Args["filter"]));
                if (rel.Many)
                    return new JArray(related.Select(r => Project(r, target, s, ctx)));
                JObject one = related.FirstOrDefault();
                return one == null ? null : Project(one, target, s, ctx);
            }
            if (s.Name.EndsWith("Pg") && type.Rel.TryGetValue(s.Name.Substring(0, s.Name.Length - 2), out GrafRelation pgRel) && pgRel.Many)
                return Page(Related(row, pgRel), Schema.Types[pgRel.Target], s, ctx);
            JToken value = GetValue(row, type, s.Name);
            if (type.Files.TryGetValue(s.Name, out string format) && value?.Type == JTokenType.String
                && ((string)value).StartsWith(BlobPrefix, StringComparison.Ordinal) && _blobs.TryGetValue(((string)value).Substring(BlobPrefix.Length), out byte[] data))
                return format == "text" ? Encoding.UTF8.GetString(data) : Convert.ToBase64String(data);
            return Output(value, s);
        }

        /// <summary>Выборка из значения без типа (вложенный объект, ответ buildDocRc)</summary>
        private JToken ProjectLoose(JToken value, GqlField f)
        {
            if (IsNull(value) || f.Selections == null)
                return Output(value, null);
            if (value is JArray arr)
                return new JArray(arr.Select(x => ProjectLoose(x, f)));
            if (!(value is JObject obj))
                return Output(value, null);
            var o = new JObject();
            foreach (GqlField s in f.Selections)
                o[s.Key] = Output(obj[s.Name], s);
            return o;
        }

        private JToken Output(JToken value, GqlField f)
        {
            if (IsNull(value))
                return null;
            if (f?.Selections != null && (value is JObject || value is JArray))
                return ProjectLoose(value, f);
            return value.DeepClone();
        }

        /// <summary>Значение поля: хранимое, псевдоним или вычисляемое {поле}Search (верхний регистр)</summary>
        private static JToken GetValue(JObject row, GrafType type, string name)
        {
            if (type != null && type.Alias.TryGetValue(name, out string real))
                name = real;
            if (row.TryGetValue(name, out JToken v))
                return v;
            if (name.Length > 6 && name.EndsWith("Search", StringComparison.Ordinal))
            {
                JToken source = row[name.Substring(0, name.Length - 6)];
                return IsNull(source) ? null : new JValue(ToText(source).ToUpperInvariant());
            }
            return null;
        }

        private IEnumerable<JObject> Related(JObject row, GrafRelation rel)
        {
            for (int i = 0; i < rel.Local.Length; i++)
                if (IsNull(row[rel.Local[i]]))
                    return Enumerable.Empty<JObject>();
            return Table(rel.Target).Where(t =>
            {
                for (int i = 0; i < rel.Local.Length; i++)
                    if (Compare(t[rel.Foreign[i]], row[rel.Local[i]]) != 0)
                        return false;
                return true;
            }).ToList();
        }

        #endregion

        #region Фильтры

        private bool Match(JObject row, GrafType type, JToken filter)
        {
            if (IsNull(filter))
                return true;
            if (!(filter is JObject fo))
                throw new GqlException("Фильтр должен быть объектом");
            foreach (JProperty p in fo.Properties())
            {
                bool ok;
                switch (p.Name)
                {
                    case "and":
                        ok = p.Value is JArray andList ? andList.All(x => Match(row, type, x)) : Match(row, type, p.Value);
                        break;
                    case "or":
                        ok = p.Value is JArray orList
                            ? orList.Any(x => Match(row, type, x))
                            : ((JObject)p.Value).Properties().Any(x => Match(row, type, new JObject(new JProperty(x.Name, x.Value))));
                        break;
                    case "not":
                        ok = !Match(row, type, p.Value);
                        break;
                    default:
                        if (!(p.Value is JObject cond))
                            throw new GqlException($"Условие фильтра по '{p.Name}' должно быть объектом");
                        if (type.Rel.TryGetValue(p.Name, out GrafRelation rel))
                            ok = MatchRelation(row, rel, cond);
                        else
                        {
                            JToken value = GetValue(row, type, p.Name);
                            ok = cond.Properties().All(c => Test(value, c.Name, c.Value));
                        }
                        break;
                }
                if (!ok)
                    return false;
            }
            return true;
        }

        private bool MatchRelation(JObject row, GrafRelation rel, JObject cond)
        {
            GrafType target = Schema.Types[rel.Target];
            List<JObject> related = Related(row, rel).ToList();
            foreach (JProperty c in cond.Properties())
            {
                bool ok;
                switch (c.Name)
                {
                    case "any":
                    case "some":
                    case "matches":
                        ok = related.Any(r => Match(r, target, c.Value));
                        break;
                    case "all":
                        ok = related.All(r => Match(r, target, c.Value));
                        break;
                    case "none":
                        ok = !related.Any(r => Match(r, target, c.Value));
                        break;
                    case "isNull":
                        ok = ToBool(c.Value) == (related.Count == 0);
                        break;
                    default:
                        throw new GqlException($"Неизвестный оператор фильтра связи '{c.Name}'");
                }
                if (!ok)
                    return false;
            }
            return true;
        }

        private static bool Test(JToken value, string op, JToken arg)
        {
            JToken wanted = Operand(arg);
            switch (op)
            {
                case "equal":
                    return AreEqual(value, wanted);
                case "notEqual":
                    return !AreEqual(value, wanted);
                case "greater":
                    return Compare(value, wanted) > 0;
                case "greaterOrEqual":
                    return Compare(value, wanted) >= 0;
                case "less":
                    return Compare(value, wanted) < 0;
                case "lessOrEqual":
                    return Compare(value, wanted) <= 0;
                case "contains":
                    return !IsNull(value) && ToText(value).IndexOf(ToText(wanted), StringComparison.OrdinalIgnoreCase) >= 0;
                case "notContains":
                    return IsNull(value) || ToText(value).IndexOf(ToText(wanted), StringComparison.OrdinalIgnoreCase) < 0;
                case "startsWith":
                    return !IsNull(value) && ToText(value).StartsWith(ToText(wanted), StringComparison.OrdinalIgnoreCase);
                case "endsWith":
                    return !IsNull(value) && ToText(value).EndsWith(ToText(wanted), StringComparison.OrdinalIgnoreCase);
                case "in":
                    return (arg as JArray ?? new JArray(arg)).Any(x => AreEqual(value, Operand(x)));
                case "notIn":
                    return !(arg as JArray ?? new JArray(arg)).Any(x => AreEqual(value, Operand(x)));
                case "isNull":
                    return ToBool(wanted) == IsNull(value);
                case "isNullOrEmpty":
                    return ToBool(wanted) == (IsNull(value) || ToText(value).Length == 0);
                default:
                    throw new GqlException($"Неизвестный оператор фильтра '{op}'");
            }
        }

        /// <summary>Операнд условия: {value: x} или само значение</summary>
        private static JToken Operand(JToken arg) => arg is JObject o && o.ContainsKey("value") ? o["value"] : arg;

        private static bool AreEqual(JToken a, JToken b) => IsNull(b) ? IsNull(a) : Compare(a, b) == 0;

        #endregion

        #region Мутации

        private JToken Mutate(GqlField f, GrafContext ctx)
        {
            if (f.Name == "writeProt")
                return WriteProt(f, ctx);
            Match m = MutationName.Match(f.Name);
            string typeName = m.Success ? char.ToLowerInvariant(m.Groups[2].Value[0]) + m.Groups[2].Value.Substring(1) : null;
            if (typeName == null || !Schema.Types.TryGetValue(typeName, out GrafType type))
                throw new GqlException($"Поле '{f.Name}' отсутствует в типе Mutation");
            if (!(f.Args["input"] is JObject input))
                throw new GqlException($"Мутация '{f.Name}' требует аргумента input");

            var backup = _tables.ToDictionary(x => x.Key, x => x.Value.Select(r => (JObject)r.DeepClone()).ToList());
            JObject row = null;
            string failure = null;
            try
            {
                switch (m.Groups[1].Value)
                {
                    case "create":
                        row = Create(type, DataOf(input, "data"), ctx, null, null);
                        break;
                    case "update":
                        row = Update(type, DataOf(input, "data"), ctx);
                        break;
                    default:
                        row = Delete(type, DataOf(input, "pk"));
                        break;
                }
            }
            catch (Exception e)
            {
                // Мутация атомарна: при отказе данные возвращаются к прежним
                foreach (var t in backup)
                {
                    _tables[t.Key].Clear();
                    _tables[t.Key].AddRange(t.Value);
                }
                if (!(e is MutationFailure))
                    throw;
                failure = e.Message;
                row = null;
            }
            return Payload(f, input, failure, row == null ? null : (Func<GqlField, JToken>)(s => Project(row, type, s, ctx)));
        }

        private static JObject DataOf(JObject input, string name)
        {
            return input[name] as JObject ?? throw new GqlException($"Не задан input.{name}");
        }

        private JObject Payload(GqlField f, JObject input, string failure, Func<GqlField, JToken> data)
        {
            var result = new JObject
            {
                ["success"] = failure == null,
                ["clientMutationId"] = input["clientMutationId"]?.DeepClone(),
                ["message"] = failure,
                ["messageCode"] = failure == null ? null : "ERROR",
                ["messageData"] = null,
                ["systemMessage"] = failure,
            };
            if (f.Selections == null)
                return result;
            var o = new JObject();
            foreach (GqlField s in f.Selections)
            {
                if (s.Name == "data")
                    o[s.Key] = data == null ? null : data(s);
                else if (result.ContainsKey(s.Name))
                    o[s.Key] = result[s.Name]?.DeepClone();
                else
                    throw new GqlException($"Поле '{s.Name}' отсутствует в ответе мутации '{f.Name}'");
            }
            return o;
        }

        private JObject Create(GrafType type, JObject data, GrafContext ctx, JObject parent, GrafRelation rel)
        {
            var row = (JObject)type.Defaults.DeepClone();
            List<JProperty> nested = SetFields(type, row, data, ctx);
            if (parent != null)
                for (int i = 0; i < rel.Local.Length; i++)
                    row[rel.Foreign[i]] = parent[rel.Local[i]]?.DeepClone();
            if (type.Key != null && (IsNull(row[type.Key]) || (ToNumber(row[type.Key]) ?? 0) <= 0))
                row[type.Key] = NextIsn();
            BeforeInsert(type, row, ctx);
            Table(type.Name).Add(row);
            ApplyNested(type, row, nested, ctx);
            AfterInsert(type, row);
            return row;
        }

        private JObject Update(GrafType type, JObject data, GrafContext ctx)
        {
            string by = type.Key != null && data.ContainsKey(type.Key) ? type.Key
                : type.Alt != null && data.ContainsKey(type.Alt) ? type.Alt
                : throw new MutationFailure($"Не задан ключ записи {type.Name}");
            JObject row = Table(type.Name).FirstOrDefault(r => AreEqual(r[by], data[by]))
                ?? throw new MutationFailure($"Запись {type.Name} ({by}={data[by]}) не найдена");
            List<JProperty> nested = SetFields(type, row, data, ctx);
            ApplyNested(type, row, nested, ctx);
            return row;
        }

        private JObject Delete(GrafType type, JObject pk)
        {
            JObject row = Find(type, pk) ?? throw new MutationFailure($"Запись {type.Name} не найдена");
            Table(type.Name).Remove(row);
            return row;
        }

        private JObject Find(GrafType type, JObject fields)
        {
            return Table(type.Name).FirstOrDefault(r => fields.Properties().All(p => AreEqual(GetValue(r, type, p.Name), p.Value)));
        }

        /// <summary>Запись простых полей; поля-связи с операциями возвращаются для ApplyNested</summary>
        private List<JProperty> SetFields(GrafType type, JObject row, JObject data, GrafContext ctx)
        {
            var nested = new List<JProperty>();
            foreach (JProperty p in data.Properties())
            {
                if (type.Rel.ContainsKey(p.Name))
                {
                    nested.Add(p);
                    continue;
                }
                JToken value = p.Value.DeepClone();
                if (value.Type == JTokenType.String)
                {
                    string s = (string)value;
                    if (type.Files.ContainsKey(p.Name) && ctx.Uploads.TryGetValue(s, out byte[] upload))
                        value = AddBlob(upload);
                    else if ((p.Name.EndsWith("Date", StringComparison.Ordinal) || p.Name.EndsWith("date", StringComparison.Ordinal))
                        && TryDate(value, out DateTime d, out bool dateOnly))
                        value = d.ToString(dateOnly ? "yyyy-MM-dd'T'00:00:00" : "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                }
                row[p.Name] = value;
            }
            return nested;
        }

        /// <summary>Вложенные операции над связями: {createX:{..}}, {updateX:{..}}, {deleteX:{..}}, {attachX:{..}}, {detachX:{..}}</summary>
        private void ApplyNested(GrafType type, JObject row, List<JProperty> nested, GrafContext ctx)
        {
            foreach (JProperty p in nested)
            {
                GrafRelation rel = type.Rel[p.Name];
                GrafType target = Schema.Types[rel.Target];
                foreach (JToken item in p.Value as JArray ?? new JArray(p.Value))
                {
                    if (!(item is JObject ops))
                        throw new GqlException($"Поле-связь '{p.Name}' ждёт операции вида {{create...:{{...}}}}");
                    foreach (JProperty op in ops.Properties())
                    {
                        Match m = NestedOpName.Match(op.Name);
                        if (!m.Success || !(op.Value is JObject opData))
                            throw new GqlException($"Неизвестная операция '{op.Name}' в поле '{p.Name}'");
                        switch (m.Groups[1].Value)
                        {
                            case "create":
                                Create(target, opData, ctx, row, rel);
                                break;
                            case "update":
                                Update(target, opData, ctx);
                                break;
                            case "delete":
                                Delete(target, opData);
                                break;
                            default:
                                JObject other = Find(target, opData)
                                    ?? throw new MutationFailure($"Запись {target.Name} для '{p.Name}' не найдена");
                                bool attach = m.Groups[1].Value == "attach";
                                for (int i = 0; i < rel.Local.Length; i++)
                                {
                                    if (rel.Many)
                                        other[rel.Foreign[i]] = attach ? row[rel.Local[i]]?.DeepClone() : null;
                                    else
                                        row[rel.Local[i]] = attach ? other[rel.Foreign[i]]?.DeepClone() : null;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>Что СЭД заполняет сама при создании записи</summary>
        private void BeforeInsert(GrafType type, JObject row, GrafContext ctx)
        {
            if (type.Key == "isnNode" && IsNull(row["due"]))
            {
                JObject parent = Table(type.Name).FirstOrDefault(x => AreEqual(x["isnNode"], row["isnHighNode"]));
                row["due"] = ((string)parent?["due"] ?? "0.") + row["isnNode"] + ".";
            }
            switch (type.Name)
            {
                case "docRc":
                    JObject group = Table("docgroupCl").FirstOrDefault(x => AreEqual(x["due"], row["dueDocgroup"]))
                        ?? throw new MutationFailure($"Группа документов {row["dueDocgroup"]} не найдена");
                    if (IsNull(row["kindDoc"]))
                        row["kindDoc"] = KindByRcType((string)group["rcType"]);
                    string cardId = ctx.UrlParams["card_id"];
                    if (IsNull(row["isnCardReg"]) && !string.IsNullOrEmpty(cardId))
                        row["isnCardReg"] = Table("department").FirstOrDefault(x => (string)x["due"] == cardId)?["isnNode"]?.DeepClone();
                    if (IsNull(row["isnCabinetReg"]) && int.TryParse(ctx.UrlParams["cabinet_id"], out int cabinet))
                        row["isnCabinetReg"] = cabinet;
                    if (IsNull(row["orderNum"]))
                        row["orderNum"] = NextOrderNum(row["dueDocgroup"]);
                    if (IsNull(row["freeNum"]))
                        row["freeNum"] = ToText(row["orderNum"]);
                    if (IsNull(row["docDate"]))
                        row["docDate"] = DateTime.Today.ToString("yyyy-MM-dd'T'00:00:00", CultureInfo.InvariantCulture);
                    row["insDate"] = Stamp();
                    break;
                case "refFile":
                    row["insDate"] = Stamp();
                    if (IsNull(row["name"]))
                        row["name"] = row["description"]?.DeepClone();
                    string contents = (string)row["contents"];
                    if (contents != null && contents.StartsWith(BlobPrefix, StringComparison.Ordinal))
                        row["filesize"] = _blobs[contents.Substring(BlobPrefix.Length)].Length;
                    break;
            }
        }

        /// <summary>
        /// Связка документов в СЭД двусторонняя: ответная запись со связкой-парой.
        /// Новая РК доступна в картотеке регистрации
        /// </summary>
        private void AfterInsert(GrafType type, JObject row)
        {
            if (type.Name == "docRc" && !IsNull(row["isnCardReg"]))
                Table("refAccessCard").Add(new JObject
                {
                    ["isnRefAccessCard"] = NextIsn(),
                    ["isnRefDoc"] = row["isnDoc"].DeepClone(),
                    ["due"] = Table("department").FirstOrDefault(x => AreEqual(x["isnNode"], row["isnCardReg"]))?["due"]?.DeepClone(),
                });
            if (type.Name != "refLink")
                return;
            List<JObject> links = Table("refLink");
            JObject linked = Table("docRc").FirstOrDefault(x => AreEqual(x["isnDoc"], row["isnLinkedDoc"]));
            JObject own = Table("docRc").FirstOrDefault(x => AreEqual(x["isnDoc"], row["isnRefDoc"]));
            if (linked == null || own == null || links.Any(x => AreEqual(x["isnRefDoc"], row["isnLinkedDoc"]) && AreEqual(x["isnLinkedDoc"], row["isnRefDoc"])))
                return;
            JObject linkCl = Table("linkCl").FirstOrDefault(x => AreEqual(x["isnLclassif"], row["isnCllink"]));
            links.Add(new JObject
            {
                ["isnRefLink"] = NextIsn(),
                ["isnRefDoc"] = row["isnLinkedDoc"].DeepClone(),
                ["isnLinkedDoc"] = row["isnRefDoc"].DeepClone(),
                ["isnCllink"] = (linkCl?["isnPareLink"] ?? row["isnCllink"])?.DeepClone(),
                ["kindLinkedDoc"] = own["kindDoc"]?.DeepClone(),
            });
        }

        private static int KindByRcType(string rcType)
        {
            switch (rcType)
            {
                case "Incoming": return 1;
                case "CitizenLetter": return 2;
                case "Outgoing": return 3;
                default: throw new MutationFailure($"Группа документов с видом РК '{rcType}' не регистрирует РК");
            }
        }

        private long NextOrderNum(JToken docgroupDue)
        {
            return Table("docRc").Where(x => AreEqual(x["dueDocgroup"], docgroupDue))
                .Select(x => (long)(ToNumber(x["orderNum"]) ?? 0)).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>buildDocRc: заготовка РК группы документов (следующий номер)</summary>
        private JObject BuildDocRc(JObject args)
        {
            JToken due = args["dueDocgroup"];
            if (!Table("docgroupCl").Any(x => AreEqual(x["due"], due)))
                return null;
            return new JObject
            {
                ["dueDocgroup"] = due.DeepClone(),
                ["orderNum"] = NextOrderNum(due),
                ["note"] = null,
                ["annotat"] = null,
                ["docWho"] = new JArray(),
                ["refRubrics"] = new JArray(),
                ["refSends"] = new JArray(),
            };
        }

        /// <summary>writeProt: запись протокола изменений</summary>
        private JToken WriteProt(GqlField f, GrafContext ctx)
        {
            if (!(f.Args["input"] is JObject input))
                throw new GqlException("Мутация 'writeProt' требует аргумента input");
            var row = (JObject)input.DeepClone();
            row["isnProt"] = NextIsn();
            row["isnUser"] = ctx.User["isnLclassif"]?.DeepClone();
            row["protDate"] = Stamp();
            Table("prot").Add(row);
            return Payload(f, input, null, s => Project(row, Schema.Types["prot"], s, ctx));
        }

        #endregion

        #region Значения

        private static bool IsNull(JToken t) => t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined;

        private static string ToText(JToken t) => IsNull(t) ? string.Empty : t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : t.ToString(Formatting.None);

        private static bool ToBool(JToken t)
        {
            if (t?.Type == JTokenType.Boolean)
                return (bool)t;
            return (ToNumber(t) ?? 0) != 0 || string.Equals(ToText(t), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static int ToInt(JToken t, string name)
        {
            decimal? n = ToNumber(t) ?? (decimal.TryParse(ToText(t), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d) ? d : (decimal?)null);
            return n.HasValue ? (int)n.Value : throw new GqlException($"Аргумент '{name}' должен быть числом");
        }

        /// <summary>Число из числового или логического значения (строки — нет)</summary>
        private static decimal? ToNumber(JToken t)
        {
            switch (t?.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    return Convert.ToDecimal(((JValue)t).Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return (bool)t ? 1 : 0;
                default:
                    return null;
            }
        }

        private static bool TryDate(JToken t, out DateTime value, out bool dateOnly)
        {
            value = default(DateTime);
            dateOnly = false;
            if (t?.Type == JTokenType.Date)
            {
                value = (DateTime)t;
                return true;
            }
            if (t?.Type != JTokenType.String)
                return false;
            string s = (string)t;
            if (!DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                return false;
            dateOnly = s.Length == 10;
            return true;
        }

        /// <summary>Сравнение: даты как даты (дата без времени — по дню), числа как числа, строки без учёта регистра</summary>
        private static int? Compare(JToken a, JToken b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b) ? 0 : (int?)null;
            if (TryDate(a, out DateTime da, out bool aDay) && TryDate(b, out DateTime db, out bool bDay))
                return aDay || bDay ? da.Date.CompareTo(db.Date) : da.CompareTo(db);
            decimal? na = ToNumber(a), nb = ToNumber(b);
            if (na.HasValue || nb.HasValue)
            {
                if (!na.HasValue && decimal.TryParse(ToText(a), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal pa))
                    na = pa;
                if (!nb.HasValue && decimal.TryParse(ToText(b), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal pb))
                    nb = pb;
                if (na.HasValue && nb.HasValue)
                    return na.Value.CompareTo(nb.Value);
            }
            return string.Compare(ToText(a), ToText(b), StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
