// Стенд-ин Graf API СЭД для тестов и локальных запусков: разбор тела multipart/form-data
// (часть "GraphQL" с запросом и части с файлами, на которые запрос ссылается по имени).
using System;
using System.Collections.Generic;
using System.Text;

namespace SelleVex.Stubs.Graf
{
    internal static class Multipart
    {
        /// <summary>Части тела по имени (name из Content-Disposition)</summary>
        public static Dictionary<string, byte[]> Parse(byte[] body, string contentType)
        {
            string boundary = Param(contentType, "boundary") ?? throw new FormatException("В Content-Type нет boundary");
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var parts = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                    break; // завершающий разделитель
                start = SkipLineEnd(body, start);
                int next = IndexOf(body, delimiter, start);
                if (next < 0)
                    break;
                int end = next;
                if (end >= 2 && body[end - 2] == '\r' && body[end - 1] == '\n')
                    end -= 2;
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headersEnd < 0 || headersEnd > end)
                    throw new FormatException("Часть multipart без заголовков");
                string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
                string name = null;
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                        name = Param(line.Substring(line.IndexOf(':') + 1), "name");
                int dataStart = headersEnd + 4;
                var data = new byte[Math.Max(0, end - dataStart)];
                Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                if (name != null)
                    parts[name] = data;
                pos = next;
            }
            return parts;
        }

        /// <summary>Значение параметра заголовка (name=value или name="value")</summary>
        private static string Param(string header, string name)
        {
            foreach (string piece in header.Split(';'))
            {
                int eq = piece.IndexOf('=');
                if (eq < 0 || !piece.Substring(0, eq).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    continue;
                string value = piece.Substring(eq + 1).Trim();
                return value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value;
            }
            return null;
        }

        private static int SkipLineEnd(byte[] body, int pos)
        {
            if (pos < body.Length && body[pos] == '\r')
                pos++;
            if (pos < body.Length && body[pos] == '\n')
                pos++;
            return pos;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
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
