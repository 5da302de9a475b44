// Стенд-ин Graf API СЭД для тестов и локальных запусков: самоподписанный сертификат localhost
// для HTTPS. HttpListener под Mono берёт сертификат порта из ~/.config/.mono/httplistener/{port}.cer
// и закрытый ключ из {port}.pvk; рядом пишется {port}.pem. Машина, где работает программа, доверяет ему,
// как доверяла бы сертификату настоящего сервера СЭД: Trust (или cert-sync --user {port}.pem).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SelleVex.Stubs.Graf
{
    internal static class LoopbackCertificate
    {
        /// <summary>Готовит сертификат порта (если его ещё нет) и возвращает путь к PEM</summary>
        public static string Ensure(int port)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            Directory.CreateDirectory(dir);
            string cer = Path.Combine(dir, port + ".cer");
            string pvk = Path.Combine(dir, port + ".pvk");
            string pem = Path.Combine(dir, port + ".pem");
            if (!File.Exists(cer) || !File.Exists(pvk))
            {
                // Один сертификат на все порты: доверять нужно только ему
                string sharedCer = Path.Combine(dir, "GrafServer-localhost.cer");
                string sharedPvk = Path.Combine(dir, "GrafServer-localhost.pvk");
                if (!File.Exists(sharedCer) || !File.Exists(sharedPvk))
                {
                    using (var rsa = new RSACryptoServiceProvider(2048))
                    {
                        File.WriteAllBytes(sharedPvk, Pvk(rsa));
                        File.WriteAllBytes(sharedCer, Build(rsa, "localhost"));
                    }
                }
                File.Copy(sharedCer, cer, true);
                File.Copy(sharedPvk, pvk, true);
                File.Delete(pem);
            }
            if (!File.Exists(pem))
            {
                string b64 = Convert.ToBase64String(File.ReadAllBytes(cer), Base64FormattingOptions.InsertLineBreaks);
                File.WriteAllText(pem, "-----BEGIN CERTIFICATE-----\n" + b64.Replace("\r\n", "\n") + "\n-----END CERTIFICATE-----\n", Encoding.ASCII);
            }
            return pem;
        }

        /// <summary>
        /// Добавляет сертификат в доверенные корневые текущего пользователя: под Mono — в хранилище
        /// ~/.config/.mono/new-certs/Trust ({хэш имени}.0, как cert-sync --user) и в X509Store Root
        /// </summary>
        public static void Trust(string pemPath)
        {
            byte[] der = File.ReadAllBytes(Path.ChangeExtension(pemPath, ".cer"));
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(der));
            }
            if (Type.GetType("Mono.Runtime") == null)
                return;
            // Хэш имени субъекта, как у OpenSSL: SHA1 канонической записи имени (для имён, которые пишет Build,
            // это их DER без заголовка SEQUENCE: значения UTF8String в нижнем регистре)
            string cn = null, ou = null;
            foreach (string part in new X509Certificate2(der).Subject.Split(','))
            {
                string[] kv = part.Trim().Split(new[] { '=' }, 2);
                if (kv[0] == "CN") cn = kv[1];
                if (kv[0] == "OU") ou = kv[1];
            }
            byte[] name = NameContent(cn, ou);
            byte[] sha;
            using (var sha1 = SHA1.Create())
                sha = sha1.ComputeHash(name);
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(dir);
            string text = File.ReadAllText(pemPath);
            string hash = BitConverter.ToUInt32(sha, 0).ToString("x8", CultureInfo.InvariantCulture);
            for (int n = 0; ; n++)
            {
                // Сертификаты с тем же именем субъекта лежат под {хэш}.0, {хэш}.1, ...
                string file = Path.Combine(dir, hash + "." + n);
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, text);
                    return;
                }
                if (File.ReadAllText(file) == text)
                    return;
            }
        }

        /// <summary>X.509 v3: CN=localhost, SAN localhost и 127.0.0.1, идентификаторы ключа, SHA256 с RSA</summary>
        private static byte[] Build(RSA rsa, string host)
        {
            RSAParameters key = rsa.ExportParameters(false);
            byte[] sigAlg = Seq(Oid("1.2.840.113549.1.1.11"), Tlv(0x05));
            byte[] serial = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(serial);
            // OU с номером сертификата делает имя субъекта (и его хэш в хранилище доверия) уникальным
            byte[] name = Seq(NameContent(host, "grafserver-" + BitConverter.ToString(serial).Replace("-", "").ToLowerInvariant()));
            DateTime now = DateTime.UtcNow;
            byte[] publicKey = Seq(Int(key.Modulus), Int(key.Exponent));
            byte[] keyId;
            using (var sha1 = SHA1.Create())
                keyId = sha1.ComputeHash(publicKey);
            byte[] tbs = Seq(
                Tlv(0xA0, Int(new byte[] { 2 })),
                Int(serial),
                sigAlg,
                name,
                Seq(Time(now.AddDays(-1)), Time(now.AddYears(10))),
                name,
                Seq(Seq(Oid("1.2.840.113549.1.1.1"), Tlv(0x05)), Tlv(0x03, new byte[] { 0 }.Concat(publicKey).ToArray())),
                Tlv(0xA3, Seq(
                    Seq(Oid("2.5.29.19"), Tlv(0x04, Seq(Tlv(0x01, new byte[] { 0xFF })))),
                    Seq(Oid("2.5.29.14"), Tlv(0x04, Tlv(0x04, keyId))),
                    Seq(Oid("2.5.29.35"), Tlv(0x04, Seq(Tlv(0x80, keyId)))),
                    Seq(Oid("2.5.29.17"), Tlv(0x04, Seq(Tlv(0x82, Encoding.ASCII.GetBytes(host)), Tlv(0x87, new byte[] { 127, 0, 0, 1 })))))));
            byte[] signature = rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Seq(tbs, sigAlg, Tlv(0x03, new byte[] { 0 }.Concat(signature).ToArray()));
        }

        /// <summary>Закрытый ключ в формате PVK: заголовок и PRIVATEKEYBLOB</summary>
        private static byte[] Pvk(RSACryptoServiceProvider rsa)
        {
            byte[] blob = rsa.ExportCspBlob(true);
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(0xB0B5F11Eu); // magic
                w.Write(0u);          // reserved
                w.Write(1u);          // AT_KEYEXCHANGE
                w.Write(0u);          // не зашифрован
                w.Write(0u);          // без соли
                w.Write((uint)blob.Length);
                w.Write(blob);
                return ms.ToArray();
            }
        }

        #region DER

        /// <summary>Содержимое имени: SET{CN}[, SET{OU}]</summary>
        private static byte[] NameContent(string cn, string ou)
        {
            byte[] content = Tlv(0x31, Seq(Oid("2.5.4.3"), Tlv(0x0C, Encoding.UTF8.GetBytes(cn))));
            return ou == null ? content : content.Concat(Tlv(0x31, Seq(Oid("2.5.4.11"), Tlv(0x0C, Encoding.UTF8.GetBytes(ou))))).ToArray();
        }

        private static byte[] Tlv(byte tag, params byte[][] content)
        {
            byte[] body = content.SelectMany(x => x).ToArray();
            var head = new List<byte> { tag };
            if (body.Length < 0x80)
                head.Add((byte)body.Length);
            else
            {
                byte[] len = BitConverter.GetBytes(body.Length).Reverse().SkipWhile(x => x == 0).ToArray();
                head.Add((byte)(0x80 | len.Length));
                head.AddRange(len);
            }
            return head.Concat(body).ToArray();
        }

        private static byte[] Seq(params byte[][] items) => Tlv(0x30, items);

        private static byte[] Int(byte[] unsignedBigEndian)
        {
            byte[] v = unsignedBigEndian.SkipWhile(x => x == 0).ToArray();
            if (v.Length == 0 || v[0] >= 0x80)
                v = new byte[] { 0 }.Concat(v).ToArray();
            return Tlv(0x02, v);
        }

        private static byte[] Oid(string oid)
        {
            int[] parts = oid.Split('.').Select(int.Parse).ToArray();
            var body = new List<byte> { (byte)(parts[0] * 40 + parts[1]) };
            foreach (int part in parts.Skip(2))
            {
                var chunk = new List<byte> { (byte)(part & 0x7F) };
                for (int v = part >> 7; v > 0; v >>= 7)
                    chunk.Insert(0, (byte)(0x80 | (v & 0x7F)));
                body.AddRange(chunk);
            }
            return Tlv(0x06, body.ToArray());
        }

        private static byte[] Time(DateTime utc) => Tlv(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"));

        #endregion
    }
}
