/*
 * Turns an Avest check result into a Russian status line for the user. A missing code or an
 * unlisted code gives an error with the result text. Success and an invalid signature give fixed
 * texts, and listed certificate or CRL states still report the signature as valid.
 */
namespace VellaDor.CryptAPI.Avest
{
  public static class AvErrorDefiner
  {
    public static string GetOverallError(AvCmResultModel avestResult)
    {
      if (!avestResult.Code.HasValue)
      {
        return $"Ошибка: {avestResult.Text}";
      }

      if (avestResult.Code.Value == AvCmResult.AVCMR_SUCCESS)
      {
        return "Подпись действительна. Сертификат действителен.";
      }

      if (avestResult.Code.Value == AvCmResult.AVCMR_SIGN_INVALID)
      {
        return "Подпись недействительна. Сертификат не проверялся.";
      }

      // Each of these certificate or CRL states keeps the signature valid and appends the result
      // text. For example, AVCMR_CRL_NOT_FOUND with Text "X" yields "Подпись действительна. X".
      if (avestResult.Code.Value == AvCmResult.AVCMR_CERT_TEMPORARY_REVOKED ||
        avestResult.Code.Value == AvCmResult.AVCMR_CERT_REVOKED ||
        avestResult.Code.Value == AvCmResult.AVCMR_CERT_ALREADY_EXPIRED ||
        avestResult.Code.Value == AvCmResult.AVCMR_CERT_EXPIRED ||
        avestResult.Code.Value == AvCmResult.AVCMR_CRL_NOT_FOUND ||
        avestResult.Code.Value == AvCmResult.AVCMR_CERT_NOT_TRUSTED ||
        avestResult.Code.Value == AvCmResult.AVCMR_CRL_EXPIRED)
      {
        return $"Подпись действительна. {avestResult.Text}";
      }

      return $"Ошибка: {avestResult.Text}";
    }
  }
}
