/*
 * Computes BELT hash sums through CryptoAPI. The static constructor resolves the algorithm id for
 * the fixed OID once. Each hashing call then opens a verify-only provider context, creates a hash
 * object with that id, feeds the data in, reads the 32-byte value and formats it as 64 uppercase
 * hex characters. Text and string lists are written to a temporary file and hashed by path, while
 * byte arrays are hashed directly. Handles are released in finally blocks, and CryptoAPI failures
 * give an empty string or, on one path in CalcBeltOfBytes, system error text instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VellaDor.CryptAPI.Avest;

namespace VellaDor
{
    /// <summary>
    /// Получение хеш-суммы БелГОСТ
    /// </summary>
    public static class BeltCalculator
    {
        /// <summary>
        /// Объект идентификатор БелГОСТ
        /// Константа соответствует "1.2.112.0.2.0.34.101.31.81"
        /// </summary>
        public const string BeltOid = "1.2.112.0.2.0.34.101.31.81";

        /// <summary>
        /// Поиск сведений об OID по его строковому значению
        /// </summary>
        private const uint CRYPT_OID_INFO_OID_KEY = 1;

        /// <summary>
        /// Контекст криптопровайдера без доступа к закрытым ключам
        /// </summary>
        private const uint CRYPT_VERIFYCONTEXT = 0xF0000000;

        /// <summary>
        /// Алгоритм БелГОСТ
        /// Идентификатор ставится в параметры CryptCreateHash
        /// *** это не OID!
        /// </summary>
        private static uint BeltAlgId;

        /// <summary>
        /// Находит alg_id
        /// </summary>
        static BeltCalculator()
        {
            FindBeltId();
        }

        /// <summary>
        /// Looks up the OID by its string form. When no entry is found, BeltAlgId stays 0 and is
        /// passed to CryptCreateHash as is.
        /// </summary>
        private static void FindBeltId()
        {
            var pOid = Crypt32_dll.CryptFindOIDInfo(CRYPT_OID_INFO_OID_KEY, BeltOid, 0);
            if (pOid != IntPtr.Zero)
            {
                // PtrToStructure copies the CryptoAPI-owned record into a managed struct, and only
                // its Algid field is kept.
                var oidInfo = (CRYPT_OID_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(pOid, typeof(CRYPT_OID_INFO));
                BeltAlgId = oidInfo.Algid;
            }
        }

        /// <summary>
        /// Получить хеш-сумму содержимого файла
        /// </summary>
        public static string CalcBeltOfContent(string text)
        {
            // A fresh GUID name gives each call its own temporary file, so concurrent calls do not
            // overwrite each other's content.
            string tempPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.txt");
            string hash;
            try
            {
                // WriteAllText without an encoding writes UTF-8 without a byte order mark, so the
                // hash covers the UTF-8 bytes of the text.
                File.WriteAllText(tempPath, text);
                hash = CalcBeltOfFile(tempPath);
            }
            finally
            {
                try
                {
                    // Delete errors are swallowed so that cleanup cannot replace the computed hash
                    // or an exception thrown by hashing.
                    File.Delete(tempPath);
                }
                catch { }
            }

            return hash;
        }

        /// <summary>
        /// Получить хеш-сумму содержимого файла
        /// </summary>
        public static string CalcBeltOfContent(IEnumerable<string> strings)
        {
            // Strings are joined with no separator, so ["ab","c"] and ["a","bc"] give the same
            // hash.
            return CalcBeltOfContent(string.Join("", strings));
        }

        /// <summary>
        /// Получить хеш-сумму содержимого файла
        /// </summary>
        public static string CalcBeltOfFile(string filePath)
        {
            // A missing file throws before any provider is opened.
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"Файл '{filePath}'  не найден.");

            string hash = string.Empty;
            IntPtr hProv = IntPtr.Zero;
            IntPtr Hash = IntPtr.Zero;

            try
            {
                // CRYPT_VERIFYCONTEXT opens the provider without a key container, which is enough
                // for hashing. Failure here throws rather than returning.
                if (!Advapi32_dll.CryptAcquireContext(
                    ref hProv,
                    string.Empty,
                    string.Empty,
                    AvConnector.AvestCspType,
                    CRYPT_VERIFYCONTEXT))
                {
                    throw new Exception("Не удалось инициализировать криптопровайдер");
                }

                if (!Advapi32_dll.CryptCreateHash(hProv, BeltAlgId, IntPtr.Zero, 0, ref Hash))
                {
                    return hash;
                }

                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (var br = new BinaryReader(fs, new ASCIIEncoding()))
                {
                    int count = 32768; // 32K буфер помогает увеличить скорость вычисления
                    var buff = br.ReadBytes(count);
                    // ReadBytes returns up to count bytes and an empty array only at end of
                    // stream. For example, a 70000-byte file is hashed as 32768, 32768 and 4464
                    // bytes.
                    while (buff.Length != 0)
                    {
                        if (!Advapi32_dll.CryptHashData(Hash, buff, (uint)buff.Length, 0))
                        {
                            return hash;
                        }
                        buff = br.ReadBytes(count);
                    }
                }

                // Формат хеш-суммы - BELT-256
                byte[] HashValue = new byte[32];
                uint HashLen = 32;
                // Parameter 2 is HP_HASHVAL. HashLen goes in as the buffer size and comes back as
                // the number of bytes written.
                if (!Advapi32_dll.CryptGetHashParam(Hash, 2, HashValue, ref HashLen, 0))
                {
                    return hash;
                }
                // BitConverter gives dash-separated pairs such as 0A-FF, and removing the dashes
                // leaves 64 hex characters for 32 bytes.
                hash = BitConverter.ToString(HashValue).Replace("-", "").ToUpper();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The last Win32 error is read before the destroy and release calls below can
                // change it. Its text replaces hash only when hash is empty, and a return already
                // executed in the try keeps the value it captured, so the early returns above
                // still give an empty string.
                var lastError = ProcessLastError();
                if (!string.IsNullOrEmpty(lastError) && string.IsNullOrEmpty(hash))
                    hash = lastError;

                if (Hash != IntPtr.Zero)
                {
                    Advapi32_dll.CryptDestroyHash(Hash);
                }

                if (hProv != IntPtr.Zero)
                {
                    Advapi32_dll.CryptReleaseContext(hProv, 0);
                }
            }

            return hash;
        }

        /// <summary>
        /// Получить хеш-сумму массива байтов
        /// </summary>
        public static string CalcBeltOfBytes(byte[] buff)
        {
            string hash = string.Empty;
            IntPtr hProv = IntPtr.Zero;
            IntPtr Hash = IntPtr.Zero;

            try
            {
                if (!Advapi32_dll.CryptAcquireContext(ref hProv, string.Empty, string.Empty, AvConnector.AvestCspType, CRYPT_VERIFYCONTEXT))
                    throw new Exception("Не удалось инициализировать криптопровайдер");

                // Because of short-circuit evaluation, CryptHashData runs only once the hash
                // object exists, and it hashes the whole array in one call. A null buff throws at
                // buff.Length, and the finally still releases the context.
                if (!Advapi32_dll.CryptCreateHash(hProv, BeltAlgId, IntPtr.Zero, 0, ref Hash)
                    || !Advapi32_dll.CryptHashData(Hash, buff, (uint)buff.Length, 0))
                {
                    return hash;
                }

                // Формат хеш-суммы - BELT-256
                byte[] HashValue = new byte[32];
                uint HashLen = 32;
                // Unlike the early return above, a failure here falls through to the final return,
                // so error text set in finally reaches the caller.
                if (Advapi32_dll.CryptGetHashParam(Hash, 2, HashValue, ref HashLen, 0))
                    hash = BitConverter.ToString(HashValue).Replace("-", "").ToUpper();
            }
            finally
            {
                var lastError = ProcessLastError();
                if (!string.IsNullOrEmpty(lastError) && string.IsNullOrEmpty(hash))
                    hash = lastError;

                if (Hash != IntPtr.Zero)
                    Advapi32_dll.CryptDestroyHash(Hash);

                if (hProv != IntPtr.Zero)
                    Advapi32_dll.CryptReleaseContext(hProv, 0);
            }

            return hash;
        }

        /// <summary>
        /// Returns null when the last error code is 0, and otherwise the trimmed system message for
        /// that code. Any exception while formatting yields its message instead.
        /// </summary>
        private static string ProcessLastError()
        {
            try
            {
                int hLastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                if (hLastError == 0)
                    return null;
                StringBuilder errorMsg = new StringBuilder(256);
                Kernel32_dll.FormatMessage(
                    FormatMessageFlag.ALLOCATE_BUFFER | FormatMessageFlag.IGNORE_INSERTS | FormatMessageFlag.FROM_SYSTEM,
                     IntPtr.Zero,
                     hLastError,
                     0,
                     out errorMsg,
                     errorMsg.Capacity,
                     IntPtr.Zero);

                return errorMsg.ToString().Trim();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Сравнение хеш-суммы файла с указанным значением 
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        /// <param name="hashForCompare">Хеш-сумма для сравнения</param>
        /// <returns></returns>
        public static bool CheckHashOfFile(string filePath, string hashForCompare)
        {
            // The comparison is exact and case-sensitive, so hashForCompare must be the 64
            // uppercase hex characters that CalcBeltOfFile produces. A missing file throws instead
            // of returning false.
            string hash = BeltCalculator.CalcBeltOfFile(filePath);
            if (hash.Equals(hashForCompare))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Сравнение хеш-суммы содержимого с указанным значением 
        /// </summary>
        /// <param name="content">Содержимое</param>
        /// <param name="hashForCompare">Хеш-сумма для сравнения</param>
        public static bool CheckHashContent(string content, string hashForCompare)
        {
            // Hashes the UTF-8 text through a temporary file and compares it with the same exact,
            // case-sensitive rule as CheckHashOfFile.
            string hash = BeltCalculator.CalcBeltOfContent(content);
            if (hash.Equals(hashForCompare))
                return true;
            else
                return false;
        }
    }
}
