/*
 * Extracts readable signer details from Base64-encoded CMS signatures. Both public extractors
 * decode the Base64, parse a SignedCms and walk its signer infos. ExtractSignerInfoAndSigningTime
 * also reads the signing-time attribute, while GetSigInformation formats only the first signer's
 * subject. GetCertDictionary turns subject names into a key-to-value map, and ExtractSigner and
 * GetFullCertInfoBySigFile pick fields from that map using the key constants. Errors come back
 * through out parameters or empty results rather than exceptions.
 */
using GarbeVio;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace SelleVex.Crypto
{
    public static class PkcsUtils
    {
        /// <summary>
        /// Returns true with certOwner and signingTime set as soon as the first signing-time
        /// attribute is found. If there is none, it still returns true, with certOwner from the
        /// last signer and signingTime null. Any exception returns false, puts the message into
        /// errCode and leaves certOwner as far as it was set.
        /// </summary>
        public static bool ExtractSignerInfoAndSigningTime(string sigContentInBase64, out string certOwner, out DateTime? signingTime, out string errCode)
        {
            certOwner = null; signingTime = null; errCode = null;
            try
            {
                var data = Convert.FromBase64String(sigContentInBase64);
                var ci = new ContentInfo(data);
                var sc = new SignedCms();
                sc.Decode(ci.Content);

                SignerInfoEnumerator sie = sc.SignerInfos.GetEnumerator(); 
                while (sie.MoveNext())
                {
                    SignerInfo si = sie.Current;
                    // Subjects whose issuer contains "ГосСУОК" are reduced to name and
                    // organisation by ExtractSigner; all others keep the raw subject string.
                    if (CriptoUtils.IsIssuerGosSUOK(si.Certificate.Issuer)) certOwner = ExtractSigner(si.Certificate.Subject);
                    else certOwner = si.Certificate.Subject;

                    CryptographicAttributeObjectEnumerator en = si.SignedAttributes.GetEnumerator();
                    while (en.MoveNext())
                    {
                        var item = en.Current;
                        //вычеты контейнера -> подпись -> аттрибуты подписи -> 5
                        if (item.Oid.Value == "1.2.840.113549.1.9.5")
                        {
                            Pkcs9SigningTime signingTime_rez;
                            if (item.Values.Count > 0 && (signingTime_rez = item.Values[0] as Pkcs9SigningTime) != null)
                            {
                                // Converted to local time, the same way SignInfoNew's SignTime is
                                // produced.
                                signingTime = signingTime_rez.SigningTime.ToLocalTime();
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errCode = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the owner text from the subject. For example, SN "Surname", "Имя, Отчество"
        /// "Given Middle" and CN "Firm" give "Surname Given Middle, Firm". CN "Firm" alone gives
        /// "Firm", and none of the three gives an empty string.
        /// </summary>
        private static string ExtractSigner(string subjectName)
        {
            List<string> resultLst = new List<string>();

            Dictionary<string, string> dic = GetCertDictionary(subjectName);

            string snStr = "";  // "SN";
            string givStr = ""; // "Имя, Отчество";
            string cnStr = "";  // "CN"; //Полное наименование предприятия  
            if (dic.ContainsKey(CONST_FML_KEY)) snStr = dic[CONST_FML_KEY].Trim();
            if (dic.ContainsKey(CONST_FFN_KEY)) givStr = dic[CONST_FFN_KEY].Trim();
            if (dic.ContainsKey(CONST_ORG_KEY)) cnStr = dic[CONST_ORG_KEY].Trim();
            // Surname and given names share one entry, separated by a space, only when both are
            // present; otherwise whichever exists becomes its own comma-separated entry.
            if (!string.IsNullOrEmpty(snStr) && !string.IsNullOrEmpty(givStr))
            {
                resultLst.Add(snStr + " " + givStr);
            }
            else
            {
                if (!string.IsNullOrEmpty(snStr)) resultLst.Add(snStr);
                if (!string.IsNullOrEmpty(givStr)) resultLst.Add(givStr);
            }
            if (!string.IsNullOrEmpty(cnStr)) resultLst.Add(cnStr);
            return string.Join(", ", resultLst);
        }


        /// <summary>
        /// Formats only the first signer, because of the break. With no signers, both the result
        /// and errCode stay empty. On failure, errCode holds the exception message and the result
        /// is empty.
        /// </summary>
        public static string GetSigInformation(string sigContentInBase64, out string errCode)
        {
            var result = string.Empty;
            errCode = string.Empty;
            try
            {
                var data = Convert.FromBase64String(sigContentInBase64);
                var ci = new ContentInfo(data);
                var sc = new SignedCms();
                sc.Decode(ci.Content);

                SignerInfoEnumerator sie = sc.SignerInfos.GetEnumerator();
                while (sie.MoveNext())
                {
                    SignerInfo si = sie.Current;
                    // Name is the distinguished-name string, which GetCertDictionary parses again
                    // into keys.
                    result = GetFullCertInfoBySigFile(si.Certificate.SubjectName.Name);
                    break;
                }
            }
            catch (Exception e)
            {
                errCode = e.Message;
            }
            return result;
        }

        public static string GetFullCertInfoBySigFile(string subjectName)
        {
            try
            {
                string result = string.Empty;
                Dictionary<string, string> dic = GetCertDictionary(subjectName);
                // The presence of the given-name key selects the person format "SN given, E, CN,
                // L, STREET", with absent parts skipped. Without it, only the CN is returned,
                // passed through DecodePC.
                if (dic.ContainsKey("Имя, Отчество"))
                {
                    List<string> resultLst = new List<string>();
                    string sn = dic.ContainsKey("SN") ? dic["SN"] : string.Empty;
                    string givenName = dic.ContainsKey("Имя, Отчество") ? dic["Имя, Отчество"] : string.Empty;
                    string givenFN = sn + " " + givenName;
                    if (!string.IsNullOrEmpty(givenFN)) resultLst.Add(givenFN);
                    if (dic.ContainsKey("E")) resultLst.Add(dic["E"]);
                    if (dic.ContainsKey("CN")) resultLst.Add(dic["CN"]);
                    if (dic.ContainsKey("L")) resultLst.Add(dic["L"]);
                    if (dic.ContainsKey("STREET")) resultLst.Add(dic["STREET"]);
                    result = string.Join(", ", resultLst);
                }
                else
                {
                    if (dic.ContainsKey(CONST_ORG_KEY))
                    {
                        result = DecodePC(dic[CONST_ORG_KEY]);
                    }
                }
                return result;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// If the CN is Punycode, returns it followed by its decoded form in parentheses, as in
        /// "source (decoded)". A failed decode returns the source unchanged.
        /// </summary>
        private static string DecodePC(string source)
        {
            try
            {
                if (PunyExtensions.IsPunyCode(source)) return source + " (" + PunyExtensions.FromPunycode(source) + ")";
            }
            catch { }
            return source;
        }

        /// <summary>
        /// Keys as they appear to the left of '=' in the decoded subject lines. The comma and space
        /// belong to the given-name key itself.
        /// </summary>
        private const string CONST_FFN_KEY = "Имя, Отчество";
        private const string CONST_FML_KEY = "SN";
        private const string CONST_ORG_KEY = "CN";
        private const string CONST_EML_KEY = "E";
        private const string CONST_GOR_KEY = "L";
        private const string CONST_STT_KEY = "STREET";

        /// <summary>
        /// Returns an empty or partial map on any failure. For example, a line without '=' makes
        /// ite[1] throw and stops parsing, keeping the keys added so far. When a key repeats, the
        /// first value wins.
        /// </summary>
        public static Dictionary<string, string> GetCertDictionary(string subjectName)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                // One particular country value in the input is rewritten to "C=BY" before parsing,
                // both in the middle of the name and at its end.
                string ss = subjectName.Replace("C=ÐÁ, ", "C=BY, ").Replace("C=ÐÁ", "C=BY").Trim();
                var dcName = new X500DistinguishedName(ss);
                var dcNameStr = dcName.Decode(X500DistinguishedNameFlags.UseNewLines);
                // Splitting on each newline character separately, with empty entries removed,
                // leaves one attribute per entry whether lines end in CR LF or LF.
                var items = dcNameStr.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var it in items)
                {
                    var ite = it.Split(new[] { '=' }, 2);
                    string key = ite[0];
                    string val = ite[1];
                    // Surrounding quotes that Decode adds to values with special characters are
                    // dropped, and inner double quotes become single quotes; for example, "\"A,
                    // B\"" becomes "A, B".
                    if (val.StartsWith("\"")) val = val.Substring(1);
                    if (val.EndsWith("\"")) val = val.Substring(0, val.Length-1);
                    val = val.Replace("\"", "'");
                    if (!dic.ContainsKey(key)) dic.Add(key, val.Trim());
                }
            }
            catch
            {
            }
            return dic;
        }
    }
}
