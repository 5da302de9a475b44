using System;

namespace SelleVex.Controller.Exceptions
{
    /// <summary>
    /// Специальное исключение для отлова в общем обработчике -
    /// если выбрасывается это исключение, то не нужно выдавать сообщение
    /// об ошибке для пользователя
    /// </summary>
    public sealed class HiddenException : Exception
    {
        internal HiddenException(string msg) : base(msg)
        {
        }
    }
}
