using System;

namespace SelleVex.Controller
{
    /// <summary>
    /// Во входящем пакете нет вложения, на которое ссылается файл документа
    /// </summary>
    public sealed class AttachmentNotFoundException : Exception
    {
        public AttachmentNotFoundException(string message) : base(message)
        {
        }
    }
}
