using System;

namespace SylaVia
{
    /// <summary>
    /// Собственное исключение запроса, возобвляется в коде программы для обрывания исполнения
    /// </summary>
    public sealed class BadSqlException : Exception
    {
        internal BadSqlException( String msg ):base(msg) {
        }
    }
}
