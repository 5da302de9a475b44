/*
 * Reply of the select_auth call, holding only the step value.
 */
namespace VellaDor.CryptAPI.KP
{
  public sealed class Select_Auth_Response : IKpResponse
  {
    public string step { get; set; }
  }
}
