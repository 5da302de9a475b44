using System;
using System.Runtime.InteropServices;
using VellaDor.CryptAPI.Avest;

namespace VellaDor
{
    /// <summary>
    /// Результат операции Avest: код завершения и его текст
    /// </summary>
    public sealed class AvCmResultModel
    {
        /// <summary>
        /// Код завершения (null - операция не дошла до Avest, см. Text)
        /// </summary>
        public AvCmResult? Code { get; set; }

        /// <summary>
        /// Текст результата
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Для json
        /// </summary>
        public AvCmResultModel() { }

        public AvCmResultModel(AvCmResult code, string text)
        {
            Code = code;
            Text = text;
        }

        /// <summary>
        /// Текст, выделенный библиотекой EdCrypto, читается и возвращается ей через FreeData
        /// </summary>
        public AvCmResultModel(AvCmResult code, IntPtr textPtr)
        {
            Code = code;
            if (textPtr != IntPtr.Zero)
            {
                Text = Marshal.PtrToStringAnsi(textPtr);
                EdCrypto.FreeData(textPtr);
            }
        }

        public AvCmResultModel(Exception ex)
        {
            Code = null;
            Text = ex.Message;
        }
    }
}
