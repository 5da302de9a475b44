/*
 * Converts host names between Unicode and Punycode through IdnMapping, and builds an https URL
 * ending in /openapi from a host.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarbeVio
{
    public static class PunyExtensions
    {
        public static string ToPunycode(this string source)
        {
            IdnMapping idnMapping = new IdnMapping();
            return idnMapping.GetAscii(source);
        }

        /// <summary>
        /// Может ли быть исходная строку быть исходной строкой в Пуниокоде
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsPunyCode(this string source)
        {
            if (string.IsNullOrEmpty(source)) { return false;  }
            string[] parts = source.Split('.');
            if (parts.Length == 0) { return false;  }
            // Returns true when any dot-separated label starts with xn--. For example, a.xn--b
            // gives true and a.b gives false.
            return parts.Any(x => x.StartsWithIgnoreCase("xn--"));
        }

        public static string FromPunycode(this string source)
        {
            IdnMapping idnMapping = new IdnMapping();
            return idnMapping.GetUnicode(source);
        }

        public static string Urlfy(string sourceUrl)
        {
            if (string.IsNullOrEmpty(sourceUrl)) { return null; }

            // Only when the trimmed, lowercased text contains обращ is the untrimmed original
            // converted to Punycode. Other input is used unchanged.
            string url = sourceUrl.Trim().ToLower().Contains("обращ") ? sourceUrl.ToPunycode() :  sourceUrl;
            return "https://" + url + "/openapi";
        }
    }
}
