/*
 * String helpers for data from DeloLib. They strip quote marks, turn underscore-separated names
 * into camel case, make strings usable as file names, wrap a string in a readable stream, and
 * format values that parse as dates. Each method stands alone and shares no state.
 */
using System;
using System.Globalization;
using System.IO;

namespace SylaVia
{
    ///<summary>
    /// Методы расширения для DeloLib
    ///</summary>
    static class DeloProviderExtensions
    {
        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise straight double quotes and both
        /// guillemets are removed, so «Name» becomes Name.
        /// </summary>
        public static string DeleteQuotes(this string source16)
        {
            if (string.IsNullOrEmpty(source16))
                return source16;

            return source16.Replace("\"", string.Empty).Replace("«", string.Empty).Replace("»", string.Empty);
        }

        /// <summary>
        /// Null or empty input throws ArgumentNullException. Example: "FIRST_NAME" splits into
        /// FIRST and NAME, giving "first" and "Name", so the result is "firstName".
        /// </summary>
        public static string ToCamelCase(this string input, char splitter = '_')
        {
            if (string.IsNullOrEmpty(input))
                throw new ArgumentNullException();

            string[] array = input.Split(splitter);
            if (array.Length == 1)
                return array[0].ToLower();

            var output = new string[array.Length];
            output[0] = array[0].ToLower(); // first letter lower case (according to camel case definition at: http://en.wikipedia.org/wiki/Camel_case

            for (int i = 1; i < array.Length; i++)
            {
                // Empty segments from doubled separators stay empty, so "a__b" yields "aB".
                string tmp2 = array[i].ToLower();
                output[i] = tmp2.Length == 0 ? tmp2 : char.ToUpper(tmp2[0]) + tmp2.Substring(1);
            }

            return string.Join("", output);
        }

        public static string GetSafeFileName(this string input)
        {
            // Trims the input, splits it on each character the platform forbids in file names and
            // rejoins the parts with underscores, so "a/b" becomes "a_b".
            return string.Join("_", input?.Trim().Split(Path.GetInvalidFileNameChars()));
        }

        ///<summary>
        /// Конвертация строки в строку, используемую в графическом редакторе
        ///</summary>
        public static string ToGrafString(this string input)
        {
            // Input without an underscore comes back unchanged, not lowercased, unlike
            // ToCamelCase. Empty segments are dropped, so "_ORG__NAME" gives "orgName".
            if (input.Contains("_"))
            {
                string[] array = input.ToLower().Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < array.Length; i++)
                {
                    if (i > 0)
                        array[i] = array[i].Substring(0, 1).ToUpper() + array[i].Substring(1);
                }
                return string.Join(string.Empty, array);
            }

            return input;
        }

        ///<summary>
        /// Создает стрим для строки
        ///</summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is not disposed, so the MemoryStream stays open for the caller, who owns
            // it.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinding to the start lets readers see the written text from the beginning.
            stream.Position = 0;
            return stream;
        }

        ///<summary>
        /// Конвертирование "грязных" объектов
        ///</summary>
        public static string GetStringValue(object value, string mask)
        {
            // The parse uses the current culture. If it fails, dt keeps its default value and the
            // method returns null. A value equal to DateTime.MinValue also returns null.
            DateTime.TryParse(Convert.ToString(value), out DateTime dt);

            if (dt != default(DateTime))
                return dt.ToString(mask, CultureInfo.InvariantCulture);

            return null;
        }
    }
}
