/*
 * Verify request that adds the signature under "cms" to the inherited data and isDetached keys.
 */
using Newtonsoft.Json;

namespace VellaDor.CryptAPI.KP
{
  internal sealed class VerifyCmsRequest : SignRequest
  {
    internal VerifyCmsRequest(string cms, string data, bool isDetached) : base(data, isDetached)
    {
      Cms = cms;
    }

    [JsonProperty("cms")]
    public string Cms { get; set; }
  }
}
