/*
 * Decodes a Base64 CMS signature and reports whether any signer carries a signed attribute with
 * one specific OID. It stops at the first match and returns false when no signer or attribute
 * matches.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace VellaDor.CryptAPI.CAPI
{
  public sealed class EdsContentParser
  {
    public static bool IsEdsContainsEosMultiAttr(string sigInBase64)
    {
      var signBytes = Convert.FromBase64String(sigInBase64);

      if (signBytes == null)
      {
        throw new Exception("Не удалось извлечь содержимое ЭЦП из файла.");
      }

      var cInfo = new ContentInfo(signBytes);
      var scms = new SignedCms();
      // Decode throws a CryptographicException on bytes that are not valid CMS, so a malformed
      // signature fails here rather than returning false.
      scms.Decode(cInfo.Content);

      if (scms.SignerInfos != null)
      {
        var sInfos = scms.SignerInfos.GetEnumerator();

        while (sInfos.MoveNext())
        {
          var cInfoEn = sInfos.Current;

          if (cInfoEn.SignedAttributes != null)
          {
            var attribsEnumerator = cInfoEn.SignedAttributes.GetEnumerator();

            while (attribsEnumerator.MoveNext())
            {
              // The OID is compared as an exact string, so the same identifier written in another
              // form would not match.
              if (attribsEnumerator.Current.Oid.Value == "1.2.840.113549.1.7.1")
              {
                return true;
              }
            }
          }
        }
      }
      return false;
    }
  }
}
