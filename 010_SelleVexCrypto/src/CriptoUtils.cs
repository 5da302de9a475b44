/*
 * Reads and checks CMS/PKCS #7 signature files. GetSigInBase64 turns raw signature-file bytes into
 * a single Base64 string, and IsOfficialEdsBase64 decodes that string to test whether the last
 * certificate in the message was issued by an issuer whose name contains "ГосСУОК". VerifySig and
 * VerifySigAsync pass the data and signature paths to a verifier, either AvVerifier in-process or
 * EdAgentHelper. Both hand the verifier's result to CheckVerifyResult. If the verifier reports
 * success, CheckVerifyResult re-reads the signature file through GetSignInfoBySigFile and compares
 * the signing time with the certificate's validity window. Verification returns null on success or
 * one of the two fixed error texts.
 */
using VellaDor;
using VellaDor.CryptAPI.Avest;
using GarbeVio;
using SelleVex.Loggers;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace SelleVex.Crypto
{
    public static class CriptoUtils
    {
        /// <summary>
        /// Decodes the whole file as an encoded CMS message and fills a SignInfoNew from its
        /// signers. With several signers, each one overwrites the same fields, so the last signer's
        /// data remain. Any failure, such as a missing file, bad encoding or a signer without a
        /// certificate, is swallowed and yields the fields set so far, possibly a fresh object
        /// whose SignTime is null.
        /// </summary>
        public static SignInfoNew GetSignInfoBySigFile(string sigFilePath)
        {
            SignInfoNew result = new SignInfoNew();
            try
            {
                var data = File.ReadAllBytes(sigFilePath);
                // ContentInfo wraps the file bytes and Content gives them back, so Decode receives
                // the raw file contents.
                var ci = new ContentInfo(data);
                var sc = new SignedCms();
                sc.Decode(ci.Content);

                SignerInfoEnumerator sie = sc.SignerInfos.GetEnumerator();
                while (sie.MoveNext())
                {
                    var current = sie.Current;
                    //Информация о подписи
                    string[] items = current.Certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // UseNewLines puts each relative name of the subject on its own line, so items
                    // holds one "key=value" string per attribute, which is the shape SetSubj
                    // splits on '='.
                    result.SetSubj(items);
                    result.CertSerial = current.Certificate.SerialNumber;
                    result.CertValidFrom = current.Certificate.NotBefore;
                    result.CertValidTo = current.Certificate.NotAfter;

                    CryptographicAttributeObjectEnumerator en = current.SignedAttributes.GetEnumerator();
                    while (en.MoveNext())
                    {
                        var item = en.Current;
                        //вычеты контейнера -> подпись -> аттрибуты подписи -> 5
                        if (item.Oid.Value == "1.2.840.113549.1.9.5")
                        {
                            // Only the PKCS #9 signing-time attribute is read, and only its first
                            // value; a value of another type leaves SignTime unchanged.
                            Pkcs9SigningTime signingTime;
                            if (item.Values.Count > 0 && (signingTime = item.Values[0] as Pkcs9SigningTime) != null)
                            {
                                // Converted to local time because X509Certificate2 reports
                                // NotBefore and NotAfter in local time, and CheckVerifyResult
                                // compares against those.
                                result.SignTime = signingTime.SigningTime.ToLocalTime();
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Получить контент контейнера в формате Base64, правильными действиями, по заданному файлу подписи
        /// </summary>
        /// <param name="sigFileData">Данные, полученные из файла подписи</param>
        /// <returns>Контент контейнера</returns>
        public static string GetSigInBase64(byte[] sigFileData)
        {
            // Null input returns null instead of throwing.
            if (sigFileData == null) return null;
            // The bytes are first read as UTF-8 text so that a text signature can be recognised;
            // binary content decoded this way usually fails the Base64 test below.
            string result = Encoding.UTF8.GetString(sigFileData);
            string rs = result;
            // Text with the PKCS7 SIGNED armour lines is cut down to its Base64 body and returned
            // without a Base64 check.
            if (result.ContainsIgnoreCase("BEGIN PKCS7 SIGNED") || result.ContainsIgnoreCase("END PKCS7 SIGNED"))
            {
                rs = rs.RemovePkcs7Headers();
                rs = rs.RemoveReturns();
                return rs;
            }
            // Otherwise, once line breaks are removed, text that is already Base64 is returned as
            // is; for example, a file of wrapped Base64 lines comes back as one line.
            rs = rs.RemoveReturns();
            if (!rs.IsBase64String())
            {
                // Content that is not Base64 text is treated as binary and encoded whole.
                rs = Convert.ToBase64String(sigFileData);
                if (result.ContainsIgnoreCase("BEGIN PKCS7 SIGNED") || result.ContainsIgnoreCase("END PKCS7 SIGNED"))
                {
                    rs = rs.RemovePkcs7Headers();
                    rs = rs.RemoveReturns();
                }
                return rs;
            }
            return rs;
        }

        /// <summary>
        /// These two texts are the only error results that CheckVerifyResult returns.
        /// </summary>
        public const string CONST_SIG_ERROR_INVALID_ECP = "ЭЦП недействительна";
        public const string CONST_SIG_ERROR_OUT_OF_DATE = "Срок действия сертификата истек или еще не начался";

        /// <summary>
        /// Returns false for null or empty input, for content that decodes to "empty_mss_blob"
        /// (compared case-insensitively), and when CMS decoding or the issuer check throws. The
        /// input must be valid Base64, because Convert.FromBase64String runs before the try.
        /// </summary>
        public static bool IsOfficialEdsBase64(string base64Content)
        {
            bool result = false;
            if (string.IsNullOrEmpty(base64Content)) return result;
            var sigaa = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Content));
            if (!sigaa.Equals("empty_mss_blob", StringComparison.OrdinalIgnoreCase))
            {
                ContentInfo ci = new ContentInfo(Convert.FromBase64String(base64Content));
                SignedCms sc = new SignedCms();
                try
                {
                    sc.Decode(ci.Content);
                    result = IsOfficialEdsInternal(sc);
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// Проверяет является ли сертификат официальной ЭЦП
        /// </summary>
        /// <param name="sc">SignedCms</param>
        /// <returns>Возвращает true, если ЭЦП была выпущена официальным ЦС, иначе - false</returns>
        private static bool IsOfficialEdsInternal(SignedCms sc)
        {
            // Uses the last certificate in the message's certificate collection. An empty
            // collection makes the index -1, and the resulting exception is caught by
            // IsOfficialEdsBase64, which then returns false.
            X509Certificate2 bossCert = sc.Certificates[sc.Certificates.Count - 1];
            if (IsIssuerGosSUOK(bossCert.Issuer)) return true;
            return false;
        }

        public static bool IsIssuerGosSUOK(string issuer)
        {
            // Case-insensitive substring match on the issuer name. PkcsUtils also uses it to
            // choose how to format the signer's name.
            return issuer.ContainsIgnoreCase("ГосСУОК");
        }

        /// <summary>
        /// Проверка ЭЦП с помощью Avest
        /// </summary>
        /// <param name="datFilePath"></param>
        /// <param name="sigFilePath"></param>
        /// <returns>Пустоту, если все прошло удачно, текст ошибки - если есть проблемы</returns>
        public static string VerifySig(string datFilePath, string sigFilePath)
        {
            LoggerBase<ReceiverLogger>.Instance.Write("Проверка ЭЦП вх. файла '" + datFilePath + "' к '" + sigFilePath + "'...", "VerifySig");
            // Verification runs synchronously in-process with the default flags.
            var result = AvVerifier.AvVerifyEdsAsFile(datFilePath, sigFilePath, AvCmVerifySignFlag.DEFAULT);
            return CheckVerifyResult(result, sigFilePath);
        }

        /// <summary>
        /// Проверка ЭЦП: через EdAgent (useEdAgent) или напрямую с помощью Avest (VerifySig)
        /// </summary>
        /// <returns>Пустоту, если все прошло удачно, текст ошибки - если есть проблемы</returns>
        public static async Task<string> VerifySigAsync(string datFilePath, string sigFilePath, bool useEdAgent)
        {
            // Without the agent, the synchronous check runs and the returned task is already
            // complete.
            if (!useEdAgent) return VerifySig(datFilePath, sigFilePath);

            LoggerBase<ReceiverLogger>.Instance.Write("Проверка ЭЦП вх. файла '" + datFilePath + "' к '" + sigFilePath + "' через EdAgent...", "VerifySigAsync");
            // The agent is checked before the request goes out; what happens when it is not
            // running is decided inside EdAgentHelper.
            EdAgentHelper.CheckAgentIsRunning();
            var result = await EdAgentHelper.VerifyFileWithEdsAsFileAsync(datFilePath, sigFilePath, AvCmVerifySignFlag.DEFAULT);
            return CheckVerifyResult(result, sigFilePath);
        }

        /// <summary>
        /// Результат проверки Avest и попадание времени подписи в срок действия сертификата
        /// </summary>
        private static string CheckVerifyResult(AvCmResultModel result, string sigFilePath)
        {
            // Any verifier code other than AVCMR_SUCCESS maps to the invalid-signature text; only
            // a successful cryptographic check goes on to the date test.
            if (result.Code != AvCmResult.AVCMR_SUCCESS) return CriptoUtils.CONST_SIG_ERROR_INVALID_ECP;
            try
            {
                var psi = CriptoUtils.GetSignInfoBySigFile(sigFilePath);
                // A missing signing time passes. Otherwise the time must lie within CertValidFrom
                // and CertValidTo inclusive; a time one second past CertValidTo returns the
                // out-of-date text. GetSignInfoBySigFile swallows its own errors, so an unreadable
                // file gives a null SignTime and passes here.
                if (psi.SignTime != null && (psi.SignTime < psi.CertValidFrom || psi.SignTime > psi.CertValidTo)) return CriptoUtils.CONST_SIG_ERROR_OUT_OF_DATE;
            }
            catch (Exception e)
            {
                // An unexpected failure while reading the dates is logged and reported as out of
                // date, not as success.
                LoggerBase<TraceLogger>.Instance.Write("Verify_Incoming_Sigs2: " + e.Message, "VerifySig");
                return CriptoUtils.CONST_SIG_ERROR_OUT_OF_DATE;
            }
            // Null means the signature is valid and was made within the certificate's validity
            // period.
            return null;
        }
    }
}
