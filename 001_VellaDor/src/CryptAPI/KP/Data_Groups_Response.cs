/*
 * Reply shape shared by the data_groups and cryptocard calls, filled from same-named JSON keys.
 */
namespace VellaDor.CryptAPI.KP
{
  public sealed class Data_Groups_Response : IKpResponse
  {
    public string SO { get; set; }

    public string SO_CERT { get; set; }

    public string rdf { get; set; }

    public string penult { get; set; }
  }
}
