using System;

namespace VellaDor
{
    /// <summary>
    /// Ответ от форк-консоли при запросе по IPC-Pipe
    /// </summary>
    public sealed class CA_Response
    {
        /// <summary>
        /// Для json
        /// </summary>
        [Obsolete("Для json")]
        public CA_Response() { }

        /// <summary>
        /// объект ответа 
        /// </summary>
        /// <param name="requestKind"> Тип запроса</param>
        public CA_Response(CA_RequestKind requestKind)
        {
            RequestKind = requestKind;
        }

        /// <summary>
        /// Тип запроса
        /// </summary>
        public CA_RequestKind RequestKind { get; set; }
    }
}
