/*
 * Gets a certificate from an ID card by asking the KP client to sign a fixed test string and
 * taking cokX509 from the response. It then imports that certificate into the Avest store, saves
 * it as a .cer file, or both, as chosen in a dialog. ExtractAsync shows the choice dialog and
 * starts the import only on confirmation. ImportInternalAsync reports each outcome through message
 * boxes and catches every exception inside its try block.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using VellaDor.CryptAPI.Avest;
using VellaDor.CryptAPI.KP;
using GarbeVio;

namespace VellaDor
{
    /// <summary>
    /// Считывание и импорт сертификатов с удостоверения ЭЦП
    /// </summary>
    public static class IdCardCertificateExtractor
    {
        /// <summary>
        /// Считывание и импорт сертификатов подписи и аутентификации с Удостоверения ЭЦП
        /// </summary>
        public static async Task ExtractAsync()
        {
            var dialog = new CertificateImportDialog();

            // ShowDialog returns a nullable bool here, so only an explicit true starts the import.
            // The two check box states are passed on unchanged, including null.
            if (dialog.ShowDialog() == true)
                await ImportInternalAsync(dialog.c1.IsChecked, dialog.c2.IsChecked);
        }

        private static async Task ImportInternalAsync(bool? impCertToAvest, bool? impCertToFile)
        {
            try
            {
                KpChecker.CheckKP();

                // Only the response's error code and certificate fields are used below, and the
                // signed data is discarded.
                Sign_Kta_Cms_Response resp = await KpClient.sign_kta_cms_async("test data string", isDetached: false);

                // Error 0 with an empty cok ends silently, without any message.
                if (resp.error == 0 && string.IsNullOrEmpty(resp.cok))
                    return;

                if (resp.error == KpErrors.PASSWORD_FIAL_25537)
                {
                    EdMessageBox.ShowWarning("Неверный пароль.", "Внимание");
                    return;
                }

                if (resp.cokX509 == null)
                {
                    EdMessageBox.ShowError(resp.error.ToString(), "Ошибка");
                    return;
                }

                // Value throws InvalidOperationException for a null check box state, and the catch
                // below turns that into an error box. The Avest import runs before the file
                // export, and both can run in one call.
                if (impCertToAvest.Value)
                {
                    AvCmResult importResult = AvCertificates.ImportToAvest(resp.cokX509.RawData);
                    switch (importResult)
                    {
                        case 0:
                            EdMessageBox.ShowInfo("Импорт сертификата в хранилище текущего пользователя завершен успешно.", "Информация");
                            break;

                        case AvCmResult.AVCMR_ALREADY_EXISTS:
                            EdMessageBox.ShowWarning("Сертификат не добавлен, уже существует.", "Внимание");
                            break;

                        default:
                            EdMessageBox.ShowError(importResult.ToString(), "Ошибка");
                            break;
                    }
                }

                if (impCertToFile.Value)
                {
                    FolderBrowserDialog folderDialog = new FolderBrowserDialog();
                    if (folderDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The file is named after the certificate serial number inside the chosen
                        // folder, and Process.Start then opens it with its associated program.
                        string resultFilePath = folderDialog.SelectedPath + "\\" + resp.cokX509.SerialNumber + ".cer";
                        File.WriteAllBytes(resultFilePath, resp.cokX509.RawData);
                        System.Diagnostics.Process.Start(resultFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks, signing, import or file writing ends here as an
                // error box and is not rethrown.
                EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка");
            }
        }
    }
}
