/*
 * Declares P/Invoke signatures for advapi32 CryptoAPI calls that acquire a provider context,
 * create and feed a hash, read and destroy it, and release the context. It also lists the
 * installed cryptographic service providers. GetInstalledCSPs walks provider indexes from zero and
 * calls the enumeration function twice for each index. The first call passes a null buffer to
 * learn the name length. The second passes a buffer of that size to read the name and type. Each
 * successful pair yields a CspProvider holding the name and numeric type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace VellaDor
{
    /// <summary>
    /// Функции CryptoAPI из advapi32.dll
    /// </summary>
    internal static class Advapi32_dll
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, uint algId, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dataLen, uint flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetHashParam(IntPtr hHash, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptEnumProvidersW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CryptEnumProviders(uint dwIndex, IntPtr pdwReserved, uint dwFlags, ref uint pdwProvType, StringBuilder pszProvName, ref uint pcbProvName);

        /// <summary>
        /// Установленные в системе криптопровайдеры
        /// </summary>
        public static List<CspProvider> GetInstalledCSPs()
        {
            var result = new List<CspProvider>();
            uint index = 0, type = 0, len = 0;
            // The loop ends at the first index where the size query fails, which happens when no
            // providers remain or on any other error. The error code is not inspected.
            while (CryptEnumProviders(index, IntPtr.Zero, 0, ref type, null, ref len))
            {
                var name = new StringBuilder((int)len);
                if (CryptEnumProviders(index, IntPtr.Zero, 0, ref type, name, ref len))
                {
                    result.Add(new CspProvider(name.ToString(), type));
                }
                // The index advances even when the second call fails, so a provider whose name
                // cannot be read is skipped rather than ending the list.
                index++;
            }
            return result;
        }
    }

    /// <summary>
    /// Криптопровайдер: имя и тип
    /// </summary>
    internal sealed class CspProvider
    {
        public CspProvider(string name, uint cspType)
        {
            Name = name;
            CspType = cspType;
        }

        public string Name { get; }

        public uint CspType { get; }
    }
}
