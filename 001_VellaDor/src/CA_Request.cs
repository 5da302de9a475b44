using System;

namespace VellaDor
{
    /// <summary>
    /// Объект запроса к форк консоли
    /// Используется через сериализованный в JSON в канал IPC-NamedPipes
    /// </summary>
    public sealed class CA_Request
    {
        /// <summary>
        /// Для json
        /// </summary>
        [Obsolete("Для json")]
        public CA_Request() { }

        /// <summary>
        /// Создание объекта запроса
        /// </summary>
        /// <param name="requestKind"> Тип запроса </param>
        /// <param name="data"> Данные, в зависимости от типа запроса </param>
        public CA_Request(CA_RequestKind requestKind, params string[] data)
        {
            RequestKind = requestKind;
            Data = data;
        }

        /// <summary>
        /// Тип запроса к консоли
        /// </summary>
        public CA_RequestKind RequestKind { get; set; }

        /// <summary>
        /// Входные данные запроса
        /// </summary>
        public string[] Data { get; set; }
    }
}
