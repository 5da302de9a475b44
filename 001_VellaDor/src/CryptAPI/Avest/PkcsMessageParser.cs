/*
 * Opens each detached signature as a message, attaches the data file as its content, and builds a
 * ParsedMessage tree with one ParsedSign per signature in the message. Each ParsedSign holds the
 * signer's certificate and the attribute certificates taken from that signature. Each signature is
 * checked on its own with AvCmMsgVerifySign, and its certificates are filled through
 * AvCertificates. After the temporary signature file is deleted, FillVerifyStatuses walks the tree
 * from the leaves up, turning validity flags and error texts into VerifyIcon and VerifyText
 * values. Any failure while opening or reading the message throws, so no partial ParsedMessage is
 * returned.
 */
using GarbeVio;
using System;
using System.IO;
using System.Linq;

namespace VellaDor.CryptAPI.Avest
{
    internal static class PkcsMessageParser
    {
        /// <summary>
        /// Parses every signature file against the same data file and keeps the input order. An
        /// empty array gives an empty result, and the first exception from ParseFromFile stops the
        /// whole call.
        /// </summary>
        public static ParsedMessage[] ParseFromFiles(string datFilePath, string[] sigsFilesPath, AvCmVerifySignFlag flags)
        {
            ParsedMessage[] messages = new ParsedMessage[sigsFilesPath.Length];
            for (int i = 0; i < sigsFilesPath.Length; i++)
            {
                ParsedMessage pm = ParseFromFile(datFilePath, sigsFilesPath[i], flags);
                messages[i] = pm;
            } 
            return messages;
        }

        public static ParsedMessage ParseFromFile(string datFilePath, string originSigFilePath, AvCmVerifySignFlag flags)
        {
            AvCmResult retVal;
            // The signature is read through Base64Helper, decoded from Base64 and written to a
            // temporary .p7s file, and that file is what gets opened as a detached message.
            string sigInBase64 = Base64Helper.GetSigInBase64(originSigFilePath);
            string tempSigFilePath = Path.GetTempFileName() + ".p7s";
            ParsedMessage pm;
            try
            {
            File.WriteAllBytes(tempSigFilePath, Convert.FromBase64String(sigInBase64));

            IntPtr h_msgTemp = IntPtr.Zero;
            // The message is opened through AvConnector.HC, and then SetMsgContent_ED attaches the
            // data file. Both steps must succeed before signatures are counted, and each failure
            // throws an AvException that carries the result code.
            retVal = EdCrypto.AvCmOpenMsg_AsVerifyDetached(AvConnector.HC, tempSigFilePath, ref h_msgTemp);

            if (retVal != AvCmResult.AVCMR_SUCCESS)
            {
                throw new AvException(retVal, $"AvCmOpenMsg_AsVerifyDetached: {retVal}");
            }

            // add content to message
            retVal = EdCrypto.SetMsgContent_ED(datFilePath, h_msgTemp);
            if (retVal != AvCmResult.AVCMR_SUCCESS)
            {
                throw new AvException(retVal, $"SetMsgContent_ED: {retVal}");
            }

            // The ParsedMessage keeps the temporary file name and h_msgTemp. The name stays on the
            // object even after the file itself is deleted in the finally block.
            pm = new ParsedMessage(Path.GetFileName(tempSigFilePath), h_msgTemp);

            int signCountTemp = EdCrypto.GetSignCount(h_msgTemp);
            // A message with no signatures is an error, so every ParsedMessage returned has at
            // least one entry in Signs.
            if (signCountTemp == 0)
            {
                throw new Exception($"Подписи не найдены");
            }
            pm.Signs = new ParsedSign[signCountTemp];

            for (int j = 0; j < signCountTemp; j++)
            {
                // For each index the code fetches the signature handle, its signing time and its
                // certificate. GetHSignByIndex and GetSignCert throw AvException on any code other
                // than success.
                IntPtr hSign = GetHSignByIndex(h_msgTemp, j);
                ParsedSign signInfo = new ParsedSign(pm, j, hSign);

                signInfo.SignDateTime = GetSignDateTime(hSign);

                IntPtr hSignCert = GetSignCert(hSign);

                AvCmResult avRetVal = EdCrypto.AvCmMsgVerifySign(h_msgTemp, hSignCert, flags);
                if (avRetVal != AvCmResult.AVCMR_SUCCESS)
                {
                    // AVCMR_CRL_EXPIRED and AVCMR_CERT_CA_NOT_FOUND still count as a valid
                    // signature. Every other non-success code marks the signature invalid and
                    // looks for error text.
                    if (avRetVal != AvCmResult.AVCMR_CRL_EXPIRED && avRetVal != AvCmResult.AVCMR_CERT_CA_NOT_FOUND)
                    {
                        signInfo.AvIsValid = false;
                        // The error text comes from the first non-empty source in this order:
                        // GetDescriptionV2 of the code, then the decoded model's Text, then the
                        // description of the model's Code, then the code's own description. If
                        // DecodeResult returns non-zero, AvValidError is not set here.
                        string tmpErrorString = avRetVal.GetDescriptionV2();
                        if (!string.IsNullOrEmpty(tmpErrorString))
                        {
                            signInfo.AvValidError = tmpErrorString;
                        }
                        else
                        {
                            if (EdCrypto.DecodeResult(avRetVal, out IntPtr resultInfo) == 0)
                            {
                                AvCmResultModel errResModel = new AvCmResultModel(avRetVal, resultInfo);
                                if (!string.IsNullOrEmpty(errResModel.Text))
                                {
                                    signInfo.AvValidError = errResModel.Text;
                                }
                                else if (errResModel.Code != null)
                                {
                                    signInfo.AvValidError = ((AvCmResult)errResModel.Code).GetDescriptionV2();
                                }
                                else
                                {
                                    signInfo.AvValidError = avRetVal.GetDescriptionV2();
                                }
                            }
                        }
                    }
                    else
                    {
                        signInfo.AvIsValid = true;
                    }
                }
                else
                {
                    signInfo.AvIsValid = true;
                }

                // Certs holds only the signer's certificate, so it has exactly one element. The
                // certificate's value is fetched as an allocated blob, and then its verification
                // data is filled.
                StdCert certDataTemp = new StdCert(AvCertificates.GetCertValueAsBlob(hSignCert, AvAttrKind.AVCM_BLOB, AvFlags.AVCMF_ALLOC), hSignCert);
                signInfo.Certs = new StdCert[1] { certDataTemp };
                StdCert currentCert = signInfo.Certs[0];
                AvCertificates.FillCertVerifyData(currentCert);

                // Attribute certificates are taken from the signature itself and each one is
                // verified. When an attribute certificate's BaseSerial differs from the signer's
                // serial number, a note is appended to its error text saying it belongs to another
                // certificate.
                AvCertificates.ExtractAcsFromSignature(currentCert, hSign);

                foreach (var item in currentCert.AttribCertificates)
                {
                    AvCertificates.FillCertVerifyData(item);
                    if (item.BaseSerial != currentCert.SerialNumber)
                    {
                        item.AvValidError = item.AvValidError + ", АС предназначен для другого сертификата";
                    }
                }
                pm.Signs[j] = signInfo;
            }

            }
            finally
            {
                // This delete runs on every path, including the throws above. FillVerifyStatuses
                // runs only when parsing succeeded.
                File.Delete(tempSigFilePath);
            }

            FillVerifyStatuses(pm);

            return pm;
        }

        /// <summary>
        /// Returns null when EdCrypto.GetSignDateTime reports non-zero or gives a null pointer. The
        /// length written into addAttrLenTemp is not used, and ParseFromFile passes the signature
        /// handle here.
        /// </summary>
        private static DateTime? GetSignDateTime(IntPtr h_msg)
        {
            DateTime? retVal = null;

            IntPtr sysTimeAsPtr = IntPtr.Zero;
            long addAttrLenTemp = 0;
            if (EdCrypto.GetSignDateTime(h_msg, ref sysTimeAsPtr, ref addAttrLenTemp) == 0)
            {
                if (sysTimeAsPtr != IntPtr.Zero)
                {
                    SYSTEMTIME sysTempResult = sysTimeAsPtr.ConvertTo<SYSTEMTIME>();
                    retVal = sysTempResult.ToDateTime();
                }
            }

            return retVal;
        }

        private static IntPtr GetHSignByIndex(IntPtr h_msg, int index)
        {
            IntPtr h_sign = IntPtr.Zero;
            AvCmResult avRetVal = EdCrypto.AvCmGetMsgSign(h_msg, index, ref h_sign);
            if (avRetVal != AvCmResult.AVCMR_SUCCESS)
            {
                throw new AvException(avRetVal);
            }
            return h_sign;
        }

        private static IntPtr GetSignCert(IntPtr h_sign)
        {
            IntPtr h_cert = IntPtr.Zero;
            AvCmResult avRetVal = EdCrypto.AvCmFindCertBySign(h_sign, ref h_cert);
            if (avRetVal != AvCmResult.AVCMR_SUCCESS)
            {
                throw new AvException(avRetVal);
            }
            return h_cert;
        }

        /// <summary>
        /// Statuses are set from the leaves up: attribute certificates first, then each
        /// certificate, then the signature. This order matters because each level's Any check reads
        /// the VerifyIcon just set on the level below. A valid item with any child that is not ok
        /// becomes childFailed with a suffix, and an invalid item shows failed with its own
        /// AvValidError. For example, a valid certificate with one invalid attribute certificate
        /// becomes childFailed, and a valid signature holding that certificate also becomes
        /// childFailed, since childFailed is not ok.
        /// </summary>
        private static void FillVerifyStatuses(ParsedMessage pm)
        {
            foreach (ParsedSign item in pm.Signs)
            {
                foreach (StdCert cert in item.Certs)
                {
                    foreach (AtrCert aCert in cert.AttribCertificates)
                    {
                        if (aCert.AvIsValid)
                        {
                            aCert.VerifyIcon = VerifyIconKind.ok;
                            aCert.VerifyText = "АС действителен";
                        }
                        else
                        {
                            aCert.VerifyIcon = VerifyIconKind.failed;
                            aCert.VerifyText = aCert.AvValidError;
                        }
                    }

                    string badAcExist = string.Empty;
                    if (cert.AttribCertificates.Any(x => x.VerifyIcon != VerifyIconKind.ok))
                    {
                        badAcExist = "есть недействительные АС";
                    }

                    if (cert.AvIsValid)
                    {
                        if (string.IsNullOrEmpty(badAcExist))
                        {
                            cert.VerifyIcon = VerifyIconKind.ok;
                            cert.VerifyText = "Сертификат действителен";
                        }
                        else
                        {
                            cert.VerifyIcon = VerifyIconKind.childFailed;
                            cert.VerifyText = $"Сертификат действителен, {badAcExist}";
                        }
                    }
                    else
                    {
                        cert.VerifyIcon = VerifyIconKind.failed;
                        cert.VerifyText = cert.AvValidError;
                    }
                }

                string badCertExist = string.Empty;
                if (item.Certs.Any(x => x.VerifyIcon != VerifyIconKind.ok))
                {
                    badCertExist = "есть недействительные сертификаты";
                }

                if (item.AvIsValid)
                {
                    if (string.IsNullOrEmpty(badCertExist))
                    {
                        item.VerifyIcon = VerifyIconKind.ok;
                        item.VerifyText = "Подпись действительна";
                    }
                    else
                    {
                        item.VerifyIcon = VerifyIconKind.childFailed;
                        item.VerifyText = $"Подпись действительна, {badCertExist}";
                    }
                }
                else
                {
                    item.VerifyIcon = VerifyIconKind.failed;
                    item.VerifyText = item.AvValidError;
                }
            }
        }
    }
}
