using System;

namespace SylaVia
{
    /// <summary>
    /// Exception для ErrCode {EOS}
    /// </summary>
    public sealed class EosException : Exception
    {
        internal EosException(int errCode, string errText) : base($"[{errCode}] {errText}")
        {
            ErrCode = errCode;
            ErrText = errText;
        }
        /// <summary>Ид ошибки EOS</summary>
        public int ErrCode { get; }
        /// <summary>Текст ошибки EOS</summary>
        public string ErrText { get; }
    }
}
