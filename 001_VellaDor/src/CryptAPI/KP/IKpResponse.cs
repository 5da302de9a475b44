namespace VellaDor.CryptAPI.KP
{
    /// <summary>
    /// Ответ службы NT Client Software
    /// </summary>
    public interface IKpResponse
    {
    }
}
