/*
 * Base request that serialises its single value under the JSON key "data".
 */
using Newtonsoft.Json;

namespace VellaDor.CryptAPI.KP
{
  internal class DataRequest
  {
    protected internal DataRequest(string data)
    {
      Data = data;
    }

    [JsonProperty("data")]
    public string Data { get; }
  }
}
