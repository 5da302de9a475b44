/*
 * Verifies the signatures of outgoing documents against their data files in a packet folder, and
 * strips PKCS7 armour lines and carriage returns from signature text. VerifyOutgoingSigsAsync
 * checks every signature of every document and keeps going past failures. It collects each failure
 * into one numbered report and throws a single CustomException only after all documents are
 * checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.Loggers;
using VellaDor;
using GarbeVio;

namespace SELLEVEX
{
    public static class EDSProcessor
    {
        /// <summary>
        /// Проверка ЭЦП исходящих документов (с ПУ УИИ)
        /// </summary>
        public static async Task VerifyOutgoingSigsAsync(List<DocTransfer30> docTransferList, string pathToPacketFolder)
        {
            var errorMessage = new System.Text.StringBuilder();
            int fileWithInvalidSignatureCount = 0;
            // A null list ends the check with no error, the same as a list with no failures.
            if (docTransferList == null) return;

            // для файловой реализации проверки подписи

            foreach (DocTransfer30 docTransfer in docTransferList)
            {
                bool fileHasInvalidSignature = false;

                // Documents without signatures are skipped rather than reported.
                if (docTransfer.Signature == null) continue;

                foreach (Signature30 signature in docTransfer.Signature)
                {
                    // The signed data is the file named by Data.Referenceid inside the packet
                    // folder, so every signature of a document is checked against that one file.
                    string datFilePath = Path.Combine(pathToPacketFolder, docTransfer.Data.Referenceid);

                    try
                    {
                        TraceLogger.Instance.Write($@"Проверка ЭЦП исх. файла '{datFilePath}'...");

                        AvCmResultModel verifyResult = VellaDor.CryptAPI.Avest.AvVerifier.AvVerifyEdsAsBase64(datFilePath, signature.Value, AvCmVerifySignFlag.DEFAULT);
                        // A non-success result is turned into an exception so that verifier
                        // failures and thrown errors share the same catch path and report format.
                        if (verifyResult.Code != AvCmResult.AVCMR_SUCCESS) throw new Exception(verifyResult.Text);
                    }
                    catch (Exception ex)
                    {
                        // The file header is written and the counter advanced only on a file's
                        // first bad signature. For example, if the first file has two bad
                        // signatures and the next has one, the report reads "1. Файл: …" with two
                        // signer/result pairs, then "2. Файл: …" with one.
                        if (!fileHasInvalidSignature)
                        {
                            fileHasInvalidSignature = true;
                            errorMessage.AppendLine($"{Environment.NewLine}{++fileWithInvalidSignatureCount}. Файл: {docTransfer.Name}");
                        }

                        errorMessage.AppendLine($@"    Владелец сертификата: {signature.Signer}");
                        errorMessage.AppendLine($@"    Результат проверки: {ex.GetRootMessage()}");
                    }
                }
            }

            if (errorMessage.Length > 0) throw new CustomException($@"Обнаружены ошибки при проверке ЭЦП:{Environment.NewLine}{errorMessage}");
        }

        /// <summary>
        /// Удаляем строки ----- BEGIN PKCS7 SIGNED ----- и ----- END PKCS7 SIGNED -----
        /// </summary>
        public static string RemoveBeginEnd(string content)
        {
            // Removing the marker lines and CR/CRLF line breaks leaves the Base64 body joined
            // together.
            content = content.Replace("----- BEGIN PKCS7 SIGNED -----", string.Empty);
            content = content.Replace("----- END PKCS7 SIGNED -----", string.Empty);
            content = content.Replace("\r\n", string.Empty);
            content = content.Replace("\r", string.Empty);

            return content;
        }
    }
}
