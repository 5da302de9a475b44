/*
 * Body of a failed service reply, which holds only a numeric error code.
 */
namespace VellaDor.CryptAPI.KP
{
  public sealed class ErrorResponse
  {
    public int error { get; set; }
  }
}
