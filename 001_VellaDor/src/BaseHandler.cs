using System;
using DravoLio;

namespace VellaDor
{
    /// <summary>
    /// Объект Avest (сертификат, подпись, сообщение) с дескриптором и результатом проверки
    /// </summary>
    public abstract class BaseHandler : EdBaseViewModel
    {
        /// <summary>
        /// Дескриптор объекта в Avest
        /// </summary>
        public IntPtr Handle { get; protected set; }

        /// <summary>
        /// Результат проверки средствами Avest
        /// </summary>
        public bool AvIsValid { get; internal set; }

        /// <summary>
        /// Текст ошибки проверки
        /// </summary>
        public string AvValidError { get; internal set; }

        private VerifyIconKind _VerifyIcon;
        public VerifyIconKind VerifyIcon
        {
            get { return _VerifyIcon; }
            internal set { SetPropertyCustom(ref _VerifyIcon, value); }
        }

        private string _VerifyText;
        public string VerifyText
        {
            get { return _VerifyText; }
            internal set { SetPropertyCustom(ref _VerifyText, value); }
        }
    }
}
