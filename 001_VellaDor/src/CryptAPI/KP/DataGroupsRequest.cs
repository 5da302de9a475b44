/*
 * Request body for the data_groups operation. Its JSON keys are the lowercase property names:
 * data, init, cmd and cert.
 */
namespace VellaDor.CryptAPI.KP
{
  internal sealed class DataGroupsRequest
  {
    internal DataGroupsRequest(string data, string init, string cmd, string cert)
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
