using SelleVex.Enumerates;

namespace SelleVex.FormatSmdo
{
    /// <summary>
    /// Ошибка, несущая код ошибки СМДО
    /// </summary>
    public interface IErrorType
    {
        ErrorCode ErrCode { get; }
    }
}
