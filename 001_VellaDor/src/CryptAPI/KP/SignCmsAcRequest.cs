/*
 * Sign request that adds the attribute certificate under the JSON key "AC".
 */
namespace VellaDor.CryptAPI.KP
{
  internal sealed class SignCmsAcRequest : SignRequest
  {
    internal SignCmsAcRequest(string data, string ac, bool isDetached) : base(data, isDetached)
    {
      AC = ac;
    }

    public string AC { get; }
  }
}
