/*
 * Stand-in of the SMDO router for tests and local runs: reads the multipart/form-data body
 * of an attachment upload (boundary possibly quoted and holding spaces, '/' and ':'; the
 * Content-Disposition values possibly unquoted, MIME-encoded or given as filename*=utf-8''...).
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SmdoRouter
{
    internal static class Multipart
    {
        internal sealed class Part
        {
            public string Name;
            public string FileName;
            public byte[] Content;
        }

        /// <summary>
        /// Граница из заголовка Content-Type multipart/form-data; null, если это не multipart.
        /// </summary>
        public static string GetBoundary(string contentType)
        {
            if (contentType == null || !contentType.TrimStart().StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                return null;
            foreach (var p in SplitParameters(contentType))
                if (p.Key == "boundary" && p.Value.Length > 0)
                    return p.Value;
            return null;
        }

        public static List<Part> Parse(byte[] body, string boundary)
        {
            var parts = new List<Part>();
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headersEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                pos += delimiter.Length;
                if (pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-')
                    break;
                int headStart = pos + 2; // CRLF после границы
                int headEnd = IndexOf(body, headersEnd, headStart);
                if (headEnd < 0)
                    break;
                int contentEnd = IndexOf(body, nextDelimiter, headEnd + 4);
                if (contentEnd < 0)
                    break;

                var part = new Part();
                string headers = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0 || !line.Substring(0, colon).Trim().Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (var p in SplitParameters(line.Substring(colon + 1)))
                    {
                        if (p.Key == "name")
                            part.Name = DecodeWord(p.Value);
                        else if (p.Key == "filename" && part.FileName == null)
                            part.FileName = DecodeWord(p.Value);
                        else if (p.Key == "filename*")
                            part.FileName = DecodeExtended(p.Value);
                    }
                }
                part.Content = new byte[contentEnd - (headEnd + 4)];
                Buffer.BlockCopy(body, headEnd + 4, part.Content, 0, part.Content.Length);
                parts.Add(part);
                pos = contentEnd + 2;
            }
            return parts;
        }

        /// <summary>
        /// Параметры "a=b; c="d"" заголовка (ключи в нижнем регистре, значения без кавычек).
        /// </summary>
        private static List<KeyValuePair<string, string>> SplitParameters(string header)
        {
            var result = new List<KeyValuePair<string, string>>();
            var items = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in header)
            {
                if (c == '"')
                    quoted = !quoted;
                if (c == ';' && !quoted)
                {
                    items.Add(current.ToString());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            items.Add(current.ToString());

            foreach (string item in items)
            {
                int eq = item.IndexOf('=');
                if (eq < 0)
                    continue;
                string value = item.Substring(eq + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
                result.Add(new KeyValuePair<string, string>(item.Substring(0, eq).Trim().ToLowerInvariant(), value));
            }
            return result;
        }

        /// <summary>
        /// "=?utf-8?B?...?=" (так .NET кодирует имя файла не в ASCII) → текст; прочее как есть.
        /// </summary>
        private static string DecodeWord(string value)
        {
            if (!value.StartsWith("=?") || !value.EndsWith("?="))
                return value;
            string[] parts = value.Substring(2, value.Length - 4).Split('?');
            if (parts.Length != 3)
                return value;
            Encoding encoding = Encoding.GetEncoding(parts[0]);
            if (parts[1].Equals("B", StringComparison.OrdinalIgnoreCase))
                return encoding.GetString(Convert.FromBase64String(parts[2]));
            return Uri.UnescapeDataString(parts[2].Replace('=', '%').Replace('_', ' '));
        }

        /// <summary>
        /// "utf-8''%D0%90.pdf" (RFC 5987) → текст.
        /// </summary>
        private static string DecodeExtended(string value)
        {
            int first = value.IndexOf('\'');
            int second = first < 0 ? -1 : value.IndexOf('\'', first + 1);
            if (second < 0)
                return value;
            return Uri.UnescapeDataString(value.Substring(second + 1));
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = Math.Max(start, 0); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
