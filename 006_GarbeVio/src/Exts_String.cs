/*
 * String helpers for case-insensitive comparison, Base64 checks and encoding, line and header
 * stripping, secure-string conversion, truncation and file-name cleanup. Most are null-tolerant
 * extensions that return the input or null, though several throw on null. The signature reader in
 * Base64Helper chains ContainsIgnoreCase, RemovePkcs7Headers, RemoveReturns and IsBase64String,
 * and the conversion helpers rely on EmptyToNull.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace GarbeVio
{
    public static class Exts_String
    {
        /// <summary>
        /// Built once in the static constructor and reused by IsBase64String; the pattern admits
        /// only the Base64 alphabet followed by at most two trailing '='.
        /// </summary>
        private static readonly Regex _isBase64Regex;

        static Exts_String()
        {
            _isBase64Regex = new Regex(@"^[a-zA-Z0-9\+/]*={0,2}$", RegexOptions.None);
        }
        public static bool ContainsIgnoreCase(this string source, string value)
        {
            // A null on either side yields false rather than throwing, even when both are null;
            // the other IgnoreCase helpers below follow the same rule.
            if (source == null || value == null) return false;
            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EqualsIgnoreCase(this string source, string value)
        {
            if (source == null || value == null) return false;
            return source.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StartsWithIgnoreCase(this string source, string value)
        {
            if (source == null || value == null) return false;
            return source.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWithIgnoreCase(this string source, string value)
        {
            if (source == null || value == null) return false;
            return source.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// вкл в xmlsec в PolicyValidatorService.cs\CertificateValidator.cs\ValidateWithPolicy()
        /// </summary>
        public static bool IsBase64String(this string str)
        {

            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return false;
                }
                // Only surrounding whitespace is trimmed, so any inner space, tab or newline fails
                // the regex. The length check alone rejects "QUJ", while "QUJD" and "QUI=" pass;
                // padding is checked by pattern only and never decoded.
                str = str.Trim();
                if (str.Length % 4 != 0)
                {
                    return false;
                }
                return _isBase64Regex.IsMatch(str);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Удаляет все эти говна \r\n \r
        /// </summary>
        public static string RemoveReturns(this string source)
        {
            if (source == null) return null;
            // CRLF pairs are removed before lone CRs so that both forms vanish; a bare LF is kept,
            // so Unix-style text still contains newlines afterwards.
            return source.Replace("\r\n", string.Empty).Replace("\r", string.Empty);
        }

        /// <summary>
        /// удаляет
        /// BEGIN
        /// END
        /// PKCS7
        /// SIGNED
        /// Встречал такое в сигах файлов base64, когда эти слова есть, они удаляются
        /// Если этого нет, то значит фаил уже очищен, или не содержит подписи в pkcs7
        /// </summary>
        public static string RemovePkcs7Headers(this string source)
        {
            // Matches five hyphens, optional whitespace, BEGIN or END, any non-hyphen text and
            // five more hyphens, so "-----BEGIN PKCS7-----" and "-----END PKCS7-----" are removed
            // and the remaining body is trimmed; a null source throws.
            return Regex.Replace(source, @"-----\s*(BEGIN|END)[^-]*-----", string.Empty).Trim();
        }

        public static string EmptyToNull(this string source)
        {
            // Empty and whitespace-only input both give null; other input comes back trimmed.
            var r = source?.Trim();

            if (!string.IsNullOrEmpty(r))
            {
                return r;
            }
            else { return null; }
        }

        public static bool IsBase64(this string base64String)
        {
            // Whitespace is rejected up front because Convert.FromBase64String skips whitespace,
            // which would let wrapped text pass; the decode below then checks padding placement
            // that the length test cannot.
            if (string.IsNullOrEmpty(base64String) || base64String.Length % 4 != 0 || base64String.Contains(" ") || base64String.Contains("\t") || base64String.Contains("\r") || base64String.Contains("\n"))
                return false;

            try
            {
                Convert.FromBase64String(base64String);
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// может по этому вот: https://stackoverflow.com/questions/11743160/how-do-i-encode-and-decode-a-base64-string-in-to-a-string и неправильно кодироыанно. encoding..UTF8, ну его нафиг.
        /// </summary>
        public static string ToBase64(this string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;

            // Encodes the UTF-8 bytes, so non-ASCII text round-trips through FromBase64, which
            // decodes as UTF-8 too; null and empty come back unchanged.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(source));
        }

        public static string ToBase64Url(this string source)
        {
            if (source == null) return null;
            var f = source.ToBase64();
            if (f == null) return null;
            return f.ToFurl();
        }

        public static string ToFurl(this string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;
            // Drops everything from the first '=' (the padding) and swaps '+' and '/' for '-' and
            // '_', so "ab?" encodes to "YWI/" and becomes "YWI_".
            return source.Split('=')[0].Replace('+', '-').Replace('/', '_');
        }

        public static string FromBase64(this string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;

            // Invalid Base64 raises FormatException here, and nothing catches it.
            byte[] data = Convert.FromBase64String(source);
            return System.Text.Encoding.UTF8.GetString(data);
        }


        public static string ReplaceInvalidFileNameChars(this string source, string replacer)
        {
            // Splitting on every invalid character and joining with replacer substitutes each one,
            // so two adjacent invalid characters yield two replacers; the invalid set depends on
            // the platform, and a null source throws.
            return string.Join(replacer, source.Split(System.IO.Path.GetInvalidFileNameChars()));
        }

        public static string GetOrgNameWithoutNonActivePrefix(string orgName)
        {
            if (string.IsNullOrEmpty(orgName))
                return orgName;

            // Removes the bracketed marker wherever it appears, in any letter case, then trims the
            // leftover spaces.
            return Regex.Replace(orgName, @"\(неактивен\)", "",
              RegexOptions.IgnoreCase | RegexOptions.Singleline).Trim();
        }

        /// <summary>
        /// Проверка, является ли символ цифрой
        /// </summary>
        public static bool IsDigit(this char source)
        {
            // Accepts only ASCII '0' to '9', unlike char.IsDigit, which also accepts other Unicode
            // decimal digits.
            switch (source)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Безопасное сравнение строк.
        /// </summary>
        /// <param name="s1">Первая строка.</param>
        /// <param name="s2">Вторая строка.</param>
        /// <returns>0, если строки равны, или 1, если строки различны.</returns>
        public static int StrComp(string s1, string s2)
        {
            // Compares ordinally, ignoring case; because EqualsIgnoreCase rejects nulls, two null
            // strings give 1.
            if (!s1.EqualsIgnoreCase(s2))
            {
                return 1;
            }
            else return 0;
        }

        /// <summary>
        /// Удаление кавычек из строки.
        /// </summary>
        /// <param name="source16">Исходная строка.</param>
        /// <returns>Строка без кавычек или исходная строка, если кавычек нет.</returns>
        public static string DeleteQuotesOnly(this string source16)
        {
            if (string.IsNullOrEmpty(source16))
                return source16;

            // Removes every double quote, including ones in the middle; single quotes stay.
            return source16.Replace("\"", string.Empty);
        }

        public static SecureString ToSecureString(this string source)
        {
            // Throws on a null source; the returned instance is read-only, and since SecureString
            // is IDisposable the caller owns its disposal.
            var secureString = new SecureString();
            foreach (var c in source)
            {
                secureString.AppendChar(c);
            }

            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// сделать обычный string из securestring
        /// https://stackoverflow.com/questions/818704/how-to-convert-securestring-to-system-string
        /// </summary>
        public static string ToPlainText(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The text is copied into an unmanaged Unicode buffer and turned into a managed
                // string, and the finally block zeroes and frees that buffer even if building the
                // string fails.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static string TakeFirst(this string source, int count, bool drawDots = false)
        {
            try
            {
                if (string.IsNullOrEmpty(source))
                {
                    return source;
                }

                // This check comes after the empty test, so an empty string with count 0 returns
                // without throwing.
                if (count <= 0)
                {
                    throw new ArgumentException("Count must be >= 1");
                }

                if (source.Length > count)
                {
                    // With drawDots the result is count + 2 characters, so "abcdef" with 3 gives
                    // "abc.."; strings no longer than count return unchanged.
                    return drawDots ? source.Substring(0, count) + ".." : source.Substring(0, count);
                }
            }
            catch (ArgumentException)
            {
                // The ArgumentException is rethrown; any other exception is swallowed and the
                // source is returned.
                throw;
            }
            catch (Exception)
            {
                // ignored
            }
            return source;
        }


        /// <summary>
        /// https://stackoverflow.com/questions/16829230/detecting-encoding-of-string-and-converting-byte-order-mark-bom
        /// </summary>
        public static byte[] GetAsUtf8BomByteArray(this string source)
        {
            byte[] data = Encoding.UTF8.GetBytes(source);

            // Prefixes the three-byte UTF-8 preamble, so "A" yields four bytes; a null source
            // throws.
            return Encoding.UTF8.GetPreamble().Concat(data).ToArray();
        }


        /// <summary>
        /// Удаляет непечатаемые управляющие символы.
        /// </summary>
        public static string RemoveNonPrintableControlCharacters(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            // \p{C} covers control, format, private-use, surrogate and unassigned characters, so
            // tabs, newlines and both halves of surrogate pairs are removed too.
            return System.Text.RegularExpressions.Regex.Replace(source, @"\p{C}+", string.Empty);
        }

        /// <summary>
        /// Готовит значение для строкового литерала в SQL: ' -> ''
        /// </summary>
        public static string FixForSelect(this string source)
        {
            // Null stays null; for example "it's" becomes "it''s".
            return source?.Replace("'", "''");
        }

        /// <summary>
        /// Возвращает расширение из строки. Заменяет невалидные символы на звездочку
        /// Отдает с точкой
        /// </summary>
        public static string GetExtension(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }

            // Path separators count as invalid file-name characters and become '*', so "a.b/c"
            // yields ".b*c" rather than an empty extension, "dir/file.txt" yields ".txt", and a
            // name without a dot yields an empty string.
            var ext = System.IO.Path.GetExtension(source.ReplaceInvalidFileNameChars("*"));

            return ext;
        }
    }
}
