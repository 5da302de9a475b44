using System;
using SelleVex.Enumerates;

namespace SelleVex.FormatSmdo
{
    /// <summary>
    /// Ошибка формирования или отправки пакета: текст для пользователя и код ошибки СМДО
    /// </summary>
    public class CustomException : Exception, IErrorType
    {
        public CustomException(string message) : this(message, ErrorCode.NOT_SPECIFIED)
        {
        }

        public CustomException(string message, ErrorCode errCode) : base(message)
        {
            ErrCode = errCode;
        }

        public ErrorCode ErrCode { get; }
    }
}
