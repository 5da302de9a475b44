/*
 * Checks two file readers. Base64Helper.GetSigInBase64 is expected to return signature content as
 * one base64 string, whether the file is PEM-wrapped, plain base64 split over lines, or raw
 * binary. IniParser.Parse is expected to return sections in file order with their key=value pairs.
 */
using System;
using System.IO;
using GarbeVio;
using Xunit;

namespace SELLEVEX.Tests.Base
{
    public class FileFormatTests
    {
        /// <summary>
        /// Writes text when text is given, and the bytes otherwise. GetTempFileName creates the
        /// file before it is written.
        /// </summary>
        private static string Temp(string text = null, byte[] bytes = null)
        {
            string path = Path.GetTempFileName();
            if (text != null) File.WriteAllText(path, text); else File.WriteAllBytes(path, bytes);
            return path;
        }

        // Подпись файла читается в base64 для отправки: PEM, готовый base64 и двоичный DER
        [Fact]
        public void Signature_file_is_read_as_plain_base64()
        {
            byte[] der = { 0x30, 0x82, 0x01, 0x0A, 0x06, 0x09, 0xFF };
            string b64 = Convert.ToBase64String(der);

            // The PEM header, footer and line breaks are removed, leaving the original base64.
            Assert.Equal(b64, Base64Helper.GetSigInBase64(Temp("-----BEGIN PKCS7-----\r\n" + b64 + "\r\n-----END PKCS7-----\r\n")));
            // Plain base64 lines are joined with the line breaks removed.
            Assert.Equal("MIIB" + "AAAA", Base64Helper.GetSigInBase64(Temp("MIIB\r\nAAAA\r\n")));
            // A binary file is encoded to the same base64 as the PEM case.
            Assert.Equal(b64, Base64Helper.GetSigInBase64(Temp(bytes: der)));
            // "END" внутри base64 - часть подписи, а не заголовка
            Assert.Equal("ENDA", Base64Helper.GetSigInBase64(Temp("-----BEGIN PKCS7-----\r\nENDA\r\n-----END PKCS7-----\r\n")));
        }

        // Так проверка КП читает NTClientSoftware.ini
        [Fact]
        public void Ini_file_gives_sections_with_their_values()
        {
            var ini = IniParser.Parse(Temp("[last_token]\r\nname=id_card\r\n\r\n[idcard]\r\nreader=ACS ACR39U 0\r\n"));

            // Caption keeps the square brackets, and the blank line between the two sections
            // produces no extra section.
            Assert.Equal(new[] { "[last_token]", "[idcard]" }, ini.Sections.ConvertAll(s => s.Caption));
            Assert.Equal("id_card", ini.Sections[0].Values["name"]);
            Assert.Equal("ACS ACR39U 0", ini.Sections[1].Values["reader"]);
        }
    }
}
