/*
 * Verifies a detached electronic signature against a data file; the signature can be given as a
 * Base64 string, a byte array or a file. The byte-array form re-encodes the bytes to Base64, and
 * the Base64 form writes the decoded bytes to a temporary file, so all three routes end in
 * VellaDorrapper.VerifySign with two file paths. AvVerifyEdsAsFile_ForMelviliaAis calls
 * EdCrypto.VerifySignFull directly instead and decodes the result with DecodeResult.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VellaDor.CryptAPI.Avest
{
    /// <summary>
    /// Проверка ЭЦП
    /// </summary>
    public static class AvVerifier
    {
        /// <summary>
        /// Проверка ЭЦП
        /// </summary>
        /// <param name="fileToVerify">Исходный файл</param>
        /// <param name="edsToVerifyAsBase64">ЭЦП</param>
        /// <param name="flags">Флаги проверки ЭЦП</param>
        /// <returns>Результат проверки</returns>
        public static AvCmResultModel AvVerifyEdsAsBase64(string fileToVerify, string edsToVerifyAsBase64, AvCmVerifySignFlag flags = AvCmVerifySignFlag.DEFAULT)
        {
            // Bad arguments are thrown as exceptions and are not returned as a result model;
            // VerifySign itself returns its failures as a model.
            if (!File.Exists(fileToVerify))
            {
                throw new FileNotFoundException("Файл не найден", fileToVerify);
            }
            if (string.IsNullOrEmpty(edsToVerifyAsBase64))
            {
                throw new ArgumentNullException(nameof(edsToVerifyAsBase64), "Параметр не заполнен");
            }

            // Path.GetTempFileName creates an empty file and returns its path. The decoded
            // signature overwrites that file, and it is deleted on both the failure path and the
            // success path.
            string tempSigFilePath = Path.GetTempFileName();
            AvCmResultModel retVal;
            try
            {
                // Invalid Base64 makes Convert.FromBase64String throw FormatException, which the
                // catch rethrows after deleting the temporary file.
                File.WriteAllBytes(tempSigFilePath, Convert.FromBase64String(edsToVerifyAsBase64));

                retVal = VellaDorrapper.VerifySign(fileToVerify, tempSigFilePath, flags);
            }
            catch
            {
                File.Delete(tempSigFilePath);
                throw;
            }
            
            File.Delete(tempSigFilePath);


            return retVal;
        }

        /// <summary>
        /// Проверка ЭЦП
        /// </summary>
        /// <param name="fileToVerify">Исходный файл</param>
        /// <param name="edsToVerifyAsByteArray">ЭЦП</param>
        /// <param name="flags">Флаги проверки ЭЦП</param>
        /// <returns>Результат проверки</returns>
        public static AvCmResultModel AvVerifyEdsAsByteArray(string fileToVerify, byte[] edsToVerifyAsByteArray, AvCmVerifySignFlag flags = AvCmVerifySignFlag.DEFAULT)
        {
            if (!File.Exists(fileToVerify))
            {
                throw new FileNotFoundException("Файл не найден", fileToVerify);
            }

            // A null array makes Convert.ToBase64String throw ArgumentNullException. An empty
            // array encodes to an empty string, which AvVerifyEdsAsBase64 then rejects with
            // ArgumentNullException.
            return AvVerifyEdsAsBase64(fileToVerify, Convert.ToBase64String(edsToVerifyAsByteArray), flags);
        }

        /// <summary>
        /// Проверка ЭЦП
        /// </summary>
        /// <param name="fileToVerify">Исходный файл</param>
        /// <param name="edsToVerifyAsFile">Файл c ЭЦП</param>
        /// <param name="flags">Флаги проверки ЭЦП</param>
        /// <returns>Результат проверки</returns>
        public static AvCmResultModel AvVerifyEdsAsFile(string fileToVerify, string edsToVerifyAsFile, AvCmVerifySignFlag flags = AvCmVerifySignFlag.DEFAULT)
        {
            if (!File.Exists(fileToVerify))
            {
                throw new FileNotFoundException("Файл не найден", fileToVerify);
            }
            if(!File.Exists(edsToVerifyAsFile))
            {
                throw new FileNotFoundException("ЭЦП не найдена", edsToVerifyAsFile);
            }
            // Both paths go straight to VerifySign, so nothing is written or deleted here.
            AvCmResultModel retVal = VellaDorrapper.VerifySign(fileToVerify, edsToVerifyAsFile, flags);

            return retVal;
        }


        public static AvCmResultModel AvVerifyEdsAsFile_ForMelviliaAis(string datFilePath, string sigFilePath, AvCmVerifySignFlag verifyFlags = AvCmVerifySignFlag.DEFAULT)
        {
            // Neither file is checked here. The only precondition is that AvConnector.HC is not
            // IntPtr.Zero; this throw sits before the try, so it reaches the caller.
            if (AvConnector.HC == IntPtr.Zero)
            {
                throw new Exception("Подключение не выполнено. Необходимо вызвать Connect.");
            }

            try
            {
                AvCmResult coreVerifyRetVal = EdCrypto.VerifySignFull(AvConnector.HC, datFilePath, sigFilePath, verifyFlags);

                EdCrypto.DecodeResult(coreVerifyRetVal, out IntPtr resultInfo);
                AvCmResultModel retVal = new AvCmResultModel(coreVerifyRetVal, resultInfo);

                return retVal;
            }
            catch (SEHException ex)
            {
                return new AvCmResultModel(ex);
            }
            catch (Exception ex)
            {
                return new AvCmResultModel(ex);
            }
        }
    }

}
