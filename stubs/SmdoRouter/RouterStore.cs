/*
 * Stand-in of the SMDO router for tests and local runs: what the router keeps.
 * Outgoing packages (as registered by their sender, with their attachments and signatures)
 * and deliveries (one per addressee of a sent package: its inbox entry, confirmId and
 * confirmation). Kept in memory; when persisting, saved after each change to
 * <data folder>/store/state.json and <data folder>/store/files/<attachment id>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmdoRouter
{
    internal sealed class StoredPackage
    {
        public string Id;
        public string Sender;
        public JArray To;
        public string HeaderId;
        public string ParentId;
        public string DateSent;
        public JToken Body;
        public JToken AdditionalProperties;
        public string MsgId;
        public DateTime Registered;
        public DateTime? Sent;
        public List<StoredAttachment> Attachments = new List<StoredAttachment>();

        /// <summary>
        /// Квитанция: в конверте есть acknowledgement.
        /// </summary>
        [JsonIgnore]
        public bool IsAck => Body?.SelectToken("envelop.body.acknowledgement")?.Type == JTokenType.Object;
    }

    internal sealed class StoredAttachment
    {
        public string Id;
        public string Name;
        public string FileName;
        public long Size;
        public DateTime? EdsStamp;
        public List<JObject> Signs = new List<JObject>();

        [JsonIgnore]
        public byte[] Content;
    }

    internal sealed class Delivery
    {
        public string ConfirmId;
        public string PackageId;
        public string IdAbonent;
        public string Name;
        public DateTime DateIn;
        public bool Confirmed;
    }

    internal sealed class RouterStore
    {
        private readonly string folder;

        public RouterStore(string folder)
        {
            this.folder = folder;
            if (folder != null && File.Exists(StatePath))
            {
                JsonConvert.PopulateObject(File.ReadAllText(StatePath), this, RouterData.JsonSettings);
                foreach (var a in Packages.SelectMany(p => p.Attachments))
                    a.Content = File.Exists(FilePath(a.Id)) ? File.ReadAllBytes(FilePath(a.Id)) : new byte[0];
            }
        }

        public List<StoredPackage> Packages = new List<StoredPackage>();
        public List<Delivery> Deliveries = new List<Delivery>();

        private string StatePath => Path.Combine(folder, "state.json");

        private string FilePath(string attachmentId) => Path.Combine(folder, "files", attachmentId);

        /// <summary>
        /// Сохранение состояния (если задана папка); вложения пишутся отдельными файлами.
        /// </summary>
        public void Save(StoredAttachment written = null)
        {
            if (folder == null)
                return;
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            if (written != null)
                File.WriteAllBytes(FilePath(written.Id), written.Content);
            var ids = new HashSet<string>(Packages.SelectMany(p => p.Attachments).Select(a => a.Id));
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "files")))
                if (!ids.Contains(Path.GetFileName(file)))
                    File.Delete(file);
            File.WriteAllText(StatePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        #region JSON, как его читает клиент

        public static string Stamp(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Пакет отправителя (форма OutPackage): ответ на регистрацию и отправку.
        /// </summary>
        public static JObject OutPackageJson(StoredPackage p)
        {
            return new JObject
            {
                ["to"] = p.To,
                ["packageId"] = p.Id,
                ["headerId"] = p.HeaderId,
                ["parentId"] = p.ParentId,
                ["dateSent"] = p.DateSent,
                ["body"] = p.Body,
                ["attachments"] = new JArray(p.Attachments.Select(OutAttachmentJson)),
                ["additionalProperties"] = p.AdditionalProperties,
            };
        }

        /// <summary>
        /// Вложение для отправителя (форма OutAttachment, подписи в виде sign[value, keyid, ...]).
        /// </summary>
        public static JObject OutAttachmentJson(StoredAttachment a)
        {
            var signs = a.Signs.Select(s => new JObject
            {
                ["value"] = s["data"],
                ["keyid"] = s["keyId"],
                ["signer"] = s["signer"],
                ["signtime"] = s["signtime"],
                ["operation_type"] = s["operationType"],
                ["orig_signature"] = s["origSignature"],
            });
            JObject json = AttachmentHead(a);
            json["sign"] = new JArray(signs);
            return json;
        }

        /// <summary>
        /// Входящий пакет адресата (форма IncomePackage).
        /// </summary>
        public static JObject IncomePackageJson(StoredPackage p, Delivery d, JObject from, JObject to)
        {
            var attachments = p.Attachments.Select(a =>
            {
                JObject json = AttachmentHead(a);
                json["sign"] = new JArray(a.Signs);
                return json;
            });
            return new JObject
            {
                ["id"] = p.Id,
                ["from"] = from,
                ["to"] = to,
                ["headerId"] = p.HeaderId,
                ["Ack"] = p.IsAck,
                ["parentId"] = p.ParentId,
                ["confirmId"] = d.ConfirmId,
                ["attachments"] = new JArray(attachments),
                ["dateIn"] = Stamp(d.DateIn),
                ["dateSent"] = p.DateSent,
                ["body"] = p.Body,
            };
        }

        private static JObject AttachmentHead(StoredAttachment a)
        {
            // антивирусной проверки у заглушки нет: antivirus=false, antivirusStmp не выдаётся
            var json = new JObject
            {
                ["id"] = a.Id,
                ["size"] = a.Size,
                ["name"] = a.Name,
                ["antivirus"] = false,
                ["eds"] = a.Signs.Count > 0,
            };
            if (a.EdsStamp.HasValue)
                json["edsStmp"] = Stamp(a.EdsStamp.Value);
            return json;
        }

        #endregion
    }
}
