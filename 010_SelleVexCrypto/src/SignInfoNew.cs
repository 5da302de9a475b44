/*
 * Holds the details read from one signer of a CMS signature: the signing time (null when absent),
 * the certificate serial and validity window, and an owner string that SetSubj builds from
 * "key=value" subject lines.
 */
using System;
using System.Collections.Generic;

namespace SelleVex.Crypto
{
    public sealed class SignInfoNew
    {
        public SignInfoNew()
        {
        }

        public DateTime? SignTime { get; set; }

        public string CertSerial { get; set; }

        public DateTime CertValidFrom { get; set; }

        public DateTime CertValidTo { get; set; }

        public string CertOwnerAndCompany { get; private set; }

        /// <summary>
        /// Keys are lower-cased and the first occurrence wins; lines without '=' are skipped. The
        /// result is sn, then the given-name part, then g, separated by spaces, such as "Surname
        /// Given Middle". Without sn it starts with a space, and repeated calls keep appending.
        /// </summary>
        public void SetSubj(string[] items) 
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var it in items)
            {
                var ite = it.Split(new[] { '=' }, 2);
                if (ite.Length < 2 || dic.ContainsKey(ite[0].ToLower())) continue;
                dic.Add(ite[0].ToLower(), ite[1]);
            }
            if (dic.ContainsKey("sn")) CertOwnerAndCompany += dic["sn"];
            if (dic.ContainsKey("имя, отчество")) CertOwnerAndCompany = CertOwnerAndCompany + " " + dic["имя, отчество"];
            if (dic.ContainsKey("g")) CertOwnerAndCompany = CertOwnerAndCompany + " " + dic["g"];
        }
    }
}
