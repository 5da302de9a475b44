/*
 * Reply of the KTA signing calls. The cok and sig setters decode their Base64 values as soon as
 * JSON deserialisation assigns them, exposing the certificate and the first signer's certificate.
 * Bad Base64, an invalid certificate or invalid CMS throws during deserialisation. A null or empty
 * value leaves the matching X509 property as it was.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace VellaDor.CryptAPI.KP
{
  public sealed class Sign_Kta_Cms_Response : IKpResponse
  {
    private string _cok;
    private string _signatureStr;

    public string cok
    {
      get => _cok;
      set
      {
        _cok = value;        
        if (!string.IsNullOrEmpty(_cok))
        {
          cokX509 = new X509Certificate2(Convert.FromBase64String(_cok));
        }
      }
    }

    public X509Certificate2 cokX509 { get; private set; }

    public string data { get; set; }

    public string sig
    {
      get => _signatureStr;
      set
      {
        _signatureStr = value;
        if (!string.IsNullOrEmpty(_signatureStr))
        {
          var cms = new SignedCms();
          cms.Decode(Convert.FromBase64String(_signatureStr));
          // Only the first SignerInfo is used, and its Certificate can be null when the CMS does
          // not embed the signer certificate.
          sigX509 = cms.SignerInfos[0].Certificate;
        }    
      }
    }

    public X509Certificate2 sigX509 { get; private set; }

    public KpErrors error { get; set; }

    public string GetErrorStr()
    {
      return $"{error.GetDescriptionV2()} Код ошибки {(int)error}.";
    }
  }
}
