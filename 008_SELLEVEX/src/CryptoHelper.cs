/*
 * Signs the attachments of outgoing documents with one certificate chosen per operation and stores
 * each signature. The public methods get the certificate and its attribute certificates from
 * GetCertsToSign, check the KP environment when the certificate is of that kind, then pass each
 * file to SignInternalAsync. That method downloads the file into its own temporary folder, signs
 * it with the Av or KP signer, uploads the Base64 signature and marks the file in memory as
 * signed. Errors are shown to the user and end the run; a user cancel ends it without a message.
 */
using VellaDor;
using VellaDor.CryptAPI;
using VellaDor.CryptAPI.Avest;
using VellaDor.CryptAPI.KP;
using GarbeVio;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SELLEVEX
{
    internal static class CryptoHelper
    {
        /// <summary>
        /// When no certificate serial is configured, the user picks a certificate interactively.
        /// Otherwise the configured serial is looked up case-insensitively among the installed
        /// certificates, and only the configured attribute certificates are kept. If the
        /// attribute-certificate list is missing or empty, outAcs stays an empty array.
        /// </summary>
        public static void GetCertsToSign(out StdCert outCert, out AtrCert[] outAcs)
        {
            outCert = null;
            outAcs = new AtrCert[] { };

            if (string.IsNullOrEmpty(SharedSettings.Current.CfsSerial))
            {
                StdCert certTS;
                AtrCert[] acsTS;

                SelectCertFromAv(out certTS, out acsTS);

                outCert = certTS;
                outAcs = acsTS;
            }
            else
            {
                var certs = AvCertificates.GetCertificates();

                outCert =
                        certs.FirstOrDefault(
                                x =>
                                    x.SerialNumber.EqualsIgnoreCase(SharedSettings.Current.CfsSerial));

                var checkAcs = SharedSettings.Current.ACsForCfs?.FirstOrDefault();

                if (checkAcs == null)
                    return;

                outAcs =
                    outCert.AttribCertificates.Where(
                        x => SharedSettings.Current.ACsForCfs.Contains(x.SerialNumber)).ToArray();
            }
        }

        private static void SelectCertFromAv(out StdCert outCert, out AtrCert[] outAcs)
        {
            outCert = null;
            outAcs = new AtrCert[] { };

            StdCert certTS;
            AtrCert[] acsTS;

            AvCertificates.SelectCertificate(out certTS, out acsTS);

            outCert = certTS;
            outAcs = acsTS;
        }

        public static async Task SignFilesInDocsAsync(DocOut[] docs)
        {
            StdCert certTS;
            AtrCert[] acsTS;
            GetCertsToSign(out certTS, out acsTS);
            // A null certificate means nothing was chosen or found, so nothing is signed and no
            // message is shown.
            if (certTS == null) return;

            // For KP certificates the environment is checked before any file is downloaded. If the
            // check fails, its message is shown and the whole operation stops.
            if (certTS.Kind == StdCertKind.Network)
            {
                try
                {
                    KpChecker.CheckKP();
                }
                catch (Exception ex)
                {
                    ex.Message.ShowError("Ошибка");
                    return;
                }
            }

            var c_ok = 0;
            foreach (var doc in docs)
            {
                foreach (var file in doc.AttachedFileList)
                {
                    try
                    {
                        var cont = await SignInternalAsync(doc, file, certTS, acsTS);

                        // False means no signature file appeared, so the run stops here and
                        // reports the documents counted so far.
                        if (!cont)
                        {
                            $"Операция подписания завершена. Обработано документов: {c_ok}.\r\nОбновите список для отправки.".ShowInfo("Информация");
                            return;
                        }
                    }
                    catch (AvException ae)
                    {
                        // A user cancel ends the current document without a message. The break
                        // skips that document's remaining files and moves on to the next document.
                        if (ae.ResultCode != AvCmResult.AVCMR_USER_CANCEL)
                            ae.ResultCode.GetDescriptionV2().ShowError("Ошибка");
                        break;
                    }
                    catch (Exception ex)
                    {
                        ex.GetRootMessage().ShowError("Ошибка");
                        break;
                    }
                }
                c_ok++;
            }

            $"Операция подписания завершена. Обработано документов: {c_ok}.\r\nОбновите список для отправки.".ShowInfo("Информация");
        }

        public static async Task SignSomeFilesAsync(DocOut doc, FileOut[] files)
        {
            StdCert certTS;
            AtrCert[] acsTS;
            GetCertsToSign(out certTS, out acsTS);
            if (certTS == null) return;

            if (certTS.Kind == StdCertKind.Network)
            {
                try
                {
                    KpChecker.CheckKP();
                }
                catch (Exception ex)
                {
                    ex.Message.ShowError("Ошибка");
                    return;
                }
            }

            // Unlike the multi-document variant, any exception here, including a cancel, stops the
            // remaining files and suppresses the final message.
            foreach (var file in files)
            {
                try
                {
                    await SignInternalAsync(doc, file, certTS, acsTS);
                }
                catch (AvException ae)
                {
                    if (ae.ResultCode != AvCmResult.AVCMR_USER_CANCEL)
                        ae.ResultCode.GetDescriptionV2().ShowError("Ошибка");
                    return;
                }
                catch (Exception ex)
                {
                    ex.GetRootMessage().ShowError("Ошибка");
                    return;
                }
            }

            $"Операция подписания завершена.".ShowInfo("Информация");
        }

        private static async Task<bool> SignInternalAsync(DocOut doc, FileOut file, StdCert certTS, AtrCert[] acsTS)
        {
            // A fresh GUID folder under to_sign keeps each file's download and signature apart
            // from other signings.
            var folder = Path.Combine(SharedSettings.FolderTemp, "to_sign", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            await Hatiko.CurrentProvider.UnloadFileClassicAsync(doc.Isn, file.IsnRefFile, folder);

            var filesInDir = Directory.GetFiles(folder);
            // The first file found is taken as the data to sign, so the folder is expected to hold
            // only the unloaded attachment.
            var datFilePath = filesInDir[0];
            var sigFilePath = Path.Combine(folder, "data.sig");

            if (certTS.Kind == StdCertKind.Private)
            {
                var SIGN_OUT_RESULT = AvSigner.CreateSign4(datFilePath, sigFilePath, certTS, acsTS); ;

                // A cancel in the Av dialog removes the temporary folder and is rethrown as
                // AvException, so the callers' CanceledByUser checks stay silent.
                if (SIGN_OUT_RESULT.Code == AvCmResult.AVCMR_USER_CANCEL)
                {
                    Directory.Delete(folder, true);
                    throw new AvException(SIGN_OUT_RESULT.Code.Value);
                }
            }
            else
            {
                await KpSigner.CreateSignAsync(datFilePath, sigFilePath, certTS, acsTS);
            }

            // With no signature file, nothing is uploaded and the caller is told to stop.
            if (!File.Exists(sigFilePath))
                return false;

            var sigBytes = File.ReadAllBytes(sigFilePath);
            var sigInBase = Convert.ToBase64String(sigBytes);

            // The signature is stored as Base64 against the attachment, with the configured
            // signing kind, the certificate holder's name and the local time. The returned id
            // links the new view model to that stored record.
            var sigIsn = await Hatiko.CurrentProvider.StoredProcedures.UploadSigAsync(
                file.IsnRefFile,
                sigInBase,
                SharedSettings.Current.SignKindIsn,
                certTS.HolderName,
                DateTime.Now);

            var evm = new EdsViewModel(sigIsn, file.IsnRefFile, SharedSettings.Current.SignKindIsn, sigBytes);
            file.Edses.Add(evm);
            // Adding the view model and setting IsSigned make the in-memory file reflect the new
            // signature.
            file.IsSigned = true;

            // The folder is removed only after a successful upload.
            Directory.Delete(folder, true);

            return true;
        }
    }
}
