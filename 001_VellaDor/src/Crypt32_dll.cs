using System;
using System.Runtime.InteropServices;

namespace VellaDor
{
    /// <summary>
    /// Функции CryptoAPI из crypt32.dll
    /// </summary>
    internal static class Crypt32_dll
    {
        /// <summary>
        /// Сведения об OID (pvKey - OID в ANSI при dwKeyType = CRYPT_OID_INFO_OID_KEY)
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr CryptFindOIDInfo(uint dwKeyType, string pvKey, uint dwGroupId);

        [DllImport("crypt32.dll", EntryPoint = "CertOpenSystemStoreW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CertOpenSystemStore(IntPtr hProv, string szSubsystemProtocol);

        /// <summary>
        /// Следующий СОС хранилища; предыдущий контекст освобождается
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertEnumCRLsInStore(IntPtr hCertStore, IntPtr pPrevCrlContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);
    }

    /// <summary>
    /// CRYPT_OID_INFO (wincrypt.h); из объединения dwValue/Algid/dwLength читается Algid
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CRYPT_OID_INFO
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.LPStr)] public string pszOID;
        public string pwszName;
        public uint dwGroupId;
        public uint Algid;
        public CRYPT_INTEGER_BLOB ExtraInfo;
        public string pwszCNGAlgid;
        public string pwszCNGExtraAlgid;
    }
}
