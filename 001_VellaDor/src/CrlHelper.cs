/*
 * Finds revocation lists in the "CA" system store whose next-update time has passed, and warns the
 * user about them. CheckForExpiredCrlsUI calls GetExpiredCrls and shows one warning that lists
 * every expired entry with its issuer and due time. Any exception becomes an error box showing the
 * root message. GetExpiredCrls opens the store, walks its CRL contexts and closes the store in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using GarbeVio;

namespace VellaDor
{
    /// <summary>
    /// Проверка срока действия списков отозванных сертификатов (СОС) в хранилище "CA"
    /// </summary>
    public static class CrlHelper
    {
        /// <summary>
        /// Сообщает пользователю о СОС с истёкшим сроком действия
        /// </summary>
        public static void CheckForExpiredCrlsUI()
        {
            try
            {
                var expired = GetExpiredCrls();
                if (expired.Count > 0)
                {
                    EdMessageBox.ShowWarning("Истёк срок действия СОС:\r\n\r\n" + string.Join("\r\n", expired) + "\r\n\r\nОбновите списки отозванных сертификатов.", "Проверка СОС");
                }
            }
            catch (Exception ex)
            {
                EdMessageBox.ShowError(ex.GetRootMessage(), "Проверка СОС");
            }
        }

        private static List<string> GetExpiredCrls()
        {
            var result = new List<string>();
            var store = Crypt32_dll.CertOpenSystemStore(IntPtr.Zero, "CA");
            if (store == IntPtr.Zero)
            {
                throw new Exception("Не удалось открыть хранилище сертификатов CA");
            }
            try
            {
                var crl = IntPtr.Zero;
                // Passing the previous context back to the enumerator frees it, so no context is
                // released here. The loop ends when the enumerator returns a null pointer.
                while ((crl = Crypt32_dll.CertEnumCRLsInStore(store, crl)) != IntPtr.Zero)
                {
                    var info = crl.ConvertTo<CRL_CONTEXT>().pCrlInfo.ConvertTo<CRL_INFO>();
                    var nextUpdate = DateTime.FromFileTimeUtc(info.NextUpdate);
                    // A zero NextUpdate means the list names no next update, so such lists are
                    // never reported as expired.
                    if (info.NextUpdate != 0 && nextUpdate < DateTime.UtcNow)
                    {
                        var issuer = new byte[info.Issuer.cbData];
                        Marshal.Copy(info.Issuer.pbData, issuer, 0, issuer.Length);
                        result.Add($"{new X500DistinguishedName(issuer).Name} (до {nextUpdate.ToLocalTime():dd.MM.yyyy HH:mm})");
                    }
                }
            }
            finally
            {
                Crypt32_dll.CertCloseStore(store, 0);
            }
            return result;
        }
    }
}
