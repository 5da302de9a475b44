/*
 * Verification reply with the verify and error values as plain strings.
 */
namespace VellaDor.CryptAPI.KP
{
  public sealed class Verify_Cms_Response : IKpResponse
  {
    public string verify { get; set; }

    public string error { get; set; }
  }
}
