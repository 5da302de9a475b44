/*
 * Adds the string key isDetached beside the inherited data key. The constructor flag becomes the
 * text "true" or "false" instead of a JSON boolean.
 */
using Newtonsoft.Json;

namespace VellaDor.CryptAPI.KP
{
  internal class SignRequest : DataRequest
  {
    protected internal SignRequest(string data, bool isDetached) : base(data)
    {
      IsDetached = isDetached ? "false" : "true";
    }

    [JsonProperty("isDetached")]
    public string IsDetached { get; set; }
  }
}
