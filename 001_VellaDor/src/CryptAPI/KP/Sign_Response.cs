/*
 * Reply with a single cms string, filled from the same-named JSON key.
 */
namespace VellaDor.CryptAPI.KP
{
  public sealed class Sign_Response : IKpResponse
  {
    public string cms { get; set; }
  }
}
