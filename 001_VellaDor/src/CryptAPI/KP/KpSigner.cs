/*
 * Signs a data file through KpClient and writes the decoded signature to a .sig file. It then
 * re-reads that file to check the signer certificate against the one the user chose. With no
 * attribute certificates it uses the plain sign call; otherwise it uses the attribute-certificate
 * call with the first one. ProcessResponse returns null for cancellation and for success without a
 * signature, and callers stop without writing a file. Service errors become exceptions.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using VellaDor.CryptAPI.Avest;
using GarbeVio;

namespace VellaDor.CryptAPI.KP
{
  public static class KpSigner
  {
    public static async Task CreateSignAsync(string datFilePath, string sigFilePath, StdCert sok, AtrCert[] atrCerts)
    {
      // Only atrCerts[0] is passed on; any further attribute certificates are ignored.
      var signInBase64 = atrCerts.Length == 0
        ? await CreateSignInternalAsync(datFilePath)
        : await CreateSignWithACsInternalAsync(datFilePath, atrCerts[0]);
      // A cancelled PIN entry or an empty reply reaches here as null or empty, so nothing is
      // written and no error is raised.
      if (string.IsNullOrEmpty(signInBase64))
      {
        return;
      }
      if (File.Exists(sigFilePath))
      {
        File.Delete(sigFilePath);
      }
      File.WriteAllBytes(sigFilePath, System.Convert.FromBase64String(signInBase64));

      // The signature must be on disk first because the parser reads both the data and the
      // signature from their paths.
      var editorInfo = PkcsMessageParser.ParseFromFile(datFilePath, sigFilePath, AvCmVerifySignFlag.DEFAULT);

      // Only the first signer's first certificate is checked. If any of its attribute certificates
      // names a different base serial than the chosen certificate, the file is removed.
      foreach (var atrCert in editorInfo.Signs[0].Certs[0].AttribCertificates)
      {
        if (atrCert.BaseSerial != sok.SerialNumber)
        {
          EdMessageBox.ShowError("При подписании были использованы атрибутные сертификаты не предназначенные для сертификата ID-карты","Ошибка");
          File.Delete(sigFilePath);
          return;
        }
      }

      // If the card's certificate differs from the chosen one, the file stays only when the user
      // agrees in the dialog; otherwise it is deleted.
      if (!sok.SerialNumber.Equals(editorInfo.Signs[0].Certs[0].SerialNumber) 
        && !EdMessageBox.IsAgree("Сертификат на ID-карте:\r\n\r\n'" + editorInfo.Signs[0].Certs[0].HolderName + 
        "'\r\n\r\nне соответствует сертификату, выбранному для подписания:\r\n\r\n'" + sok.HolderName + 
        "'\r\n\r\nСохранить подпись, созданную с использованием сертификата с ID-карты?", "Запрос", MessageBoxIcon.Question))
      {
        File.Delete(sigFilePath);
      }
    }

    public static async Task<string> CreateSignDirectAsync(string datFilePath)
    {
      return await CreateSignInternalAsync(datFilePath);
    }

    private static async Task<string> CreateSignInternalAsync(string datFilePath)
    {
      return ProcessResponse(await KpClient.sign_kta_cms_async(System.Convert.ToBase64String(File.ReadAllBytes(datFilePath)), false));
    }

    private static async Task<string> CreateSignWithACsInternalAsync(string datFilePath, AtrCert atrCert)
    {
      return
        ProcessResponse(
          await KpClient.sign_kta_cms_ac_async(System.Convert.ToBase64String(File.ReadAllBytes(datFilePath)),
                                               System.Convert.ToBase64String(atrCert.Blob), false));
    }

    private static string ProcessResponse(Sign_Kta_Cms_Response signResponse)
    {
      // A non-empty sig wins over any error code. Without one, only SUCCESS and
      // PASSWORD_ENTRY_CANCELED return null, and every other code throws with its description.
      if (signResponse == null) return null;
      if (!string.IsNullOrEmpty(signResponse.sig))
      {
        return signResponse.sig;
      }
      switch (signResponse.error)
      {
        case KpErrors.SUCCESS:
          return null;
        case KpErrors.PASSWORD_ENTRY_CANCELED:   //пользователь отменил ввод пинкода
          return null;
        default:
          throw new System.Exception(signResponse.GetErrorStr());
      }
    }
  }
}
