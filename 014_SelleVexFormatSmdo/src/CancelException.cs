using System;
using SelleVex.Enumerates;

namespace SelleVex.FormatSmdo
{
    /// <summary>
    /// Отправка отменена пользователем
    /// </summary>
    public class CancelException : Exception, IErrorType
    {
        public CancelException(ErrorCode errCode) : base("Отправка отменена пользователем.")
        {
            ErrCode = errCode;
        }

        public ErrorCode ErrCode { get; }
    }
}
