/*
 * Request body for the bauth operation. With no JsonProperty attributes, the JSON keys are the
 * property names as written: data, init, cmd and cert.
 */
namespace VellaDor.CryptAPI.KP
{
  internal class BauthRequest
  {
    protected internal BauthRequest(string data, string init, string cmd, string cert)
    {
      this.data = data;
      this.init = init;
      this.cmd = cmd;
      this.cert = cert;
    }

    public string data { get; }

    public string init { get; }

    public string cmd { get; }

    public string cert { get; }
  }
}
