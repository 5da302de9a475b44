/*
 * Decrypts a Base64 license string with AES and PKCS7 padding, checks that its first two
 * space-separated tokens match the expected expiry date and organization id, and records which
 * option codes appear among its tokens in static flags. CheckLicense is the entry point: it
 * returns an empty string on success or a message for the user, trying the organization id as
 * given and then with "org" removed. Each successful decryption overwrites the shared flags, sets
 * SharedVariables.GetPackagesTimeoutMin and raises OnLicReaded, so callers read the Contains_*
 * properties after a check.
 */
using SelleVex.Extensions;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using System;
using System.Linq;
using System.Text;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Провайдер шифрования.
    /// </summary>
    public class BCEngine
    {
        private readonly Encoding encoding;
        private readonly Org.BouncyCastle.Crypto.IBlockCipher blockCipher;
        /// <summary>
        /// Stays null unless SetPadding gets a non-null value, in which case the padded cipher is
        /// built with it.
        /// </summary>
        private Org.BouncyCastle.Crypto.Paddings.IBlockCipherPadding padding;
        private Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher cipher;

        public BCEngine(Org.BouncyCastle.Crypto.IBlockCipher blockCipher, Encoding encoding)
        {
            this.blockCipher = blockCipher;
            this.encoding = encoding;
        }

        /// <summary>
        /// A null argument is ignored, so an earlier padding is kept rather than cleared.
        /// </summary>
        public void SetPadding(Org.BouncyCastle.Crypto.Paddings.IBlockCipherPadding padding)
        {
            if (padding != null)
            {
                this.padding = padding;
            }
        }

        /// <summary>
        /// The text is encoded with the configured encoding, encrypted, and returned as Base64, the
        /// form Decrypt expects back.
        /// </summary>
        public string Encrypt(string plain, string key)
        {
            var cipher = BouncyCastleCrypto(true, encoding.GetBytes(plain), key);
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Input must be Base64 or Convert.FromBase64String throws FormatException; a wrong key or
        /// bad padding makes DoFinal throw as well.
        /// </summary>
        public string Decrypt(string cipher, string key)
        {
            var plain = BouncyCastleCrypto(false, Convert.FromBase64String(cipher), key);
            return encoding.GetString(plain);
        }

        private byte[] BouncyCastleCrypto(bool forEncrypt, byte[] input, string key)
        {
            // Rebuilt on every call, and Init below sets its direction, so one engine can both
            // encrypt and decrypt.
            cipher = padding == null
                ? new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(blockCipher)
                : new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(blockCipher, padding);

            // The key text becomes raw key bytes through the same encoding; for AES the byte count
            // must be 16, 24 or 32 or Init throws.
            var keyByte = encoding.GetBytes(key);
            cipher.Init(forEncrypt, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(keyByte));
            return cipher.DoFinal(input);
        }
    }

    public static class LicenseChecker
    {
        /// <summary>
        /// Key text used by both CheckBlockCipherLicence and DecryptLicense.
        /// </summary>
        private const string pkey = "LICENSE_KEY_PLACEHOLDER_32_BYTES";
        /// <summary>
        /// Holds the tokens of the last successfully decrypted license, or an empty array when its
        /// date or organization did not match.
        /// </summary>
        private static string[] parsedLicense = new string[] { };
        private static bool contains_Data;
        private static bool contains_OAIS_Customs;
        private static bool contains_OAIS_MinPrir;
        private static bool contains_OAIS_AP;
        private static bool contains_OAIS_PLUS;
        private static bool contains_MELVILIA_KL;
        private static bool contains_SMDO_TransInfo;
        private static bool contains_Multi_Send;
        private static bool contains_ED_Only;
        private static bool contains_SOBR;

        /// <summary>
        /// Raised with null sender and null args after every successful decryption, whether or not
        /// the license matched.
        /// </summary>
        public static event EventHandler OnLicReaded;

        /// <summary>
        /// Проверка.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expTs"></param>
        /// <param name="currentOrganizationId"></param>
        /// <returns></returns>
        public static string CheckLicense(string key, DateTime? expTs, string currentOrganizationId)
        {
            // Lowercased so the later retry can strip a lowercase "org" prefix.
            string orgId = currentOrganizationId?.ToLower();

            if (string.IsNullOrEmpty(key))
                return "Данная копия программы не лицензирована!";
            if (string.IsNullOrEmpty(orgId))
                return "Не удалось проверить лицензию: в настройках ИПО отсутствует идентификатор текущей организации в СМДО.";

            bool isValid;

            // Expiry is inclusive: with expTs 31.12.2030 the check passes on that day and fails
            // from 01.01.2031.
            if (expTs != null && DateTime.Today > expTs)
                return "Лицензия недействительна: срок действия лицензии истёк.";


            isValid = LicenseChecker.CheckBlockCipherLicence(key, expTs.Value, orgId);
            if (!isValid)
            {
                //проверяем без префикса в идентификаторе
                string tmp = orgId.Replace("org", string.Empty).Trim();
                // Retry with every "org" removed and surrounding whitespace trimmed, so "org123"
                // becomes "123"; this second call overwrites the flags set by the first.
                bool resul2 = CheckBlockCipherLicence(key, expTs.Value, tmp);
                if (!resul2)
                    return "Лицензия недействительна: проверьте в настройках ИПО строку лицензии, срок действия лицензии и идентификатор текущей организации в СМДО.";

            }

            // An empty string means the license is valid; any other return value is the message to
            // show.
            return string.Empty;
        }

        private static bool CheckBlockCipherLicence(string license, DateTime expTs, string currentOrganizationId)
        {
            var isValidLicense = false;
            var bcEngine = new BCEngine(new AesEngine(), Encoding.UTF8);
            bcEngine.SetPadding(new Pkcs7Padding());
            string decryptLicense;
            try
            {
                decryptLicense = bcEngine.Decrypt(license, pkey);
            }
            catch
            {
                // Any decryption failure (bad Base64, wrong key, bad padding) counts as invalid
                // and returns before the flags or the event are touched, leaving them as the
                // previous call set them.
                return false;
            }

            // Expected layout is date, organization id, then option codes, e.g. "31.12.2030 org123
            // a d": the date matches expTs formatted dd.MM.yyyy, the id matches ignoring case, and
            // OaisTamIntegration and MultipleSend are switched on.
            parsedLicense = decryptLicense.Split(' ');
            // When either token differs the array is emptied, so every flag below turns false and
            // Contains_Data reports no data.
            if (parsedLicense[0].Equals(expTs.GetString("dd.MM.yyyy")) && GarbeVio.Exts_String.EqualsIgnoreCase(parsedLicense[1], currentOrganizationId))
                isValidLicense = true;
            else
                parsedLicense = new string[] { };

            //OAIS авто
            contains_Data = parsedLicense.Length > 2;
            //OAIS Customs
            contains_OAIS_Customs = parsedLicense.Contains(LicenseOptions.OaisTamIntegration.GetDescriptionV2());
            //OAIS Min Prir
            contains_OAIS_MinPrir = parsedLicense.Contains(LicenseOptions.OaisMPIntegration.GetDescriptionV2());
            //MELVILIA KL
            contains_MELVILIA_KL = parsedLicense.Contains(LicenseOptions.MelviliaCl.GetDescriptionV2());
            //Мультисед - Транзитная информация
            contains_SMDO_TransInfo = parsedLicense.Contains(LicenseOptions.SmdoTransitInfo.GetDescriptionV2());
            //Режим рассылки нескольких получателей
            contains_Multi_Send = parsedLicense.Contains(LicenseOptions.MultipleSend.GetDescriptionV2());
            //Режим только распределение
            contains_ED_Only = parsedLicense.Contains(LicenseOptions.EdOnly.GetDescriptionV2());
            //Режим отправки в анонимный режим
            contains_OAIS_AP = parsedLicense.Contains(LicenseOptions.OaisAPIntegration.GetDescriptionV2());
            // CryptoPack
            Contains_CryptoPack = parsedLicense.Contains(LicenseOptions.CryptoPack.GetDescriptionV2());
            //OAIS Plus
            contains_OAIS_PLUS = parsedLicense.Contains(LicenseOptions.OaisPlusIntegration.GetDescriptionV2());
            //Режим ОбР
            contains_SOBR = parsedLicense.Contains(LicenseOptions.AppealIntergration.GetDescriptionV2());

            // Written on each successful decryption, even for a non-matching license: 5 when the
            // EdOnly code is present, otherwise 180.
            SharedVariables.GetPackagesTimeoutMin = contains_ED_Only ? 5 : 180;

            FireOnLicReaded();

            // True only when both date and organization matched.
            return isValidLicense;
        }

        /// <summary>
        /// Проброс события чтени лицензии.
        /// </summary>
        public static void FireOnLicReaded()
        {
            OnLicReaded?.Invoke(null, null);
        }

        /// <summary>
        /// Расшифровка лицензии.
        /// </summary>
        /// <param name="lic"></param>
        /// <returns></returns>
        public static string DecryptLicense(string lic)
        {
            var bcEngine = new BCEngine(new AesEngine(), Encoding.UTF8);
            bcEngine.SetPadding(new Pkcs7Padding());
            // Unlike CheckBlockCipherLicence, nothing is caught and no token is compared: bad
            // input throws to the caller and the raw decrypted text is returned.
            string decryptLicence = bcEngine.Decrypt(lic, pkey);
            return decryptLicence;
        }

        /// <summary>
        /// Лицензия содержит данные?
        /// </summary>
        public static bool Contains_Data => contains_Data;

        /// <summary>
        /// Содержит ли лицензия доступ к отправкам в ОАИС?
        /// </summary>
        public static bool Contains_OAIS_ANY => Contains_OAIS_TAM || Contains_OAIS_MPR || contains_OAIS_AP || contains_OAIS_PLUS;

        /// <summary>
        /// Доступ к таможне.
        /// </summary>
        public static bool Contains_OAIS_TAM => contains_OAIS_Customs;

        /// <summary>
        /// Доступ к минприроде.
        /// </summary>
        public static bool Contains_OAIS_MPR => contains_OAIS_MinPrir;

        /// <summary>
        /// Доступ к ИПО-КЛ.
        /// </summary>
        public static bool Contains_MELVILIA_KL => contains_MELVILIA_KL;

        /// <summary>
        /// Доступ к транзитной информации.
        /// </summary>
        public static bool Contains_Add_TransInfo => contains_SMDO_TransInfo;


        /// <summary>
        /// Режим рассылки нескольких получателей.
        /// </summary>
        public static bool Contains_Multi_Send => contains_Multi_Send;

        /// <summary>
        /// Режим распределения.
        /// </summary>
        public static bool Contains_ED_Only => contains_ED_Only;

        /// <summary>
        /// Режим отправки в анонимном режиме.
        /// </summary>
        public static bool Contains_OAIS_AP => contains_OAIS_AP;

        /// <summary>
        /// Доступ к ОАИС Плюс.
        /// </summary>
        public static bool Contains_OAIS_PLUS => contains_OAIS_PLUS;


        /// <summary>
        /// Режим работы с обращениями.
        /// </summary>
        public static bool Contains_SOBR => contains_SOBR;

        /// <summary>
        /// Признак контейнера с крипто.
        /// </summary>
        public static bool Contains_CryptoPack { get; private set; }
    }
}
