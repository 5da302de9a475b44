/*
 * An exception that carries an Avest result code. The one-argument constructor passes the code's
 * description as the message, and that description is null for an unknown code.
 */
using System;

namespace VellaDor
{
    /// <summary>
    /// Ошибка Avest с кодом завершения
    /// </summary>
    public sealed class AvException : Exception
    {
        public AvCmResult ResultCode { get; }

        public AvException(AvCmResult resultCode)
            : this(resultCode, resultCode.GetDescriptionV2())
        {
        }

        public AvException(AvCmResult resultCode, string message)
            : base(message)
        {
            ResultCode = resultCode;
        }
    }
}
