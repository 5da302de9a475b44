using System;
using System.Runtime.CompilerServices;
using GarbeVio;

namespace SylaVia
{

    /// <summary>
    /// Позволяет внешнему коду в приложении использовать собственный логгер SylaVia.dll 
    /// </summary>
    public static class ExternalLogger
    {
        private static IEdLogger _logger;

        private static bool _isEnabled = true;
        /// <summary>
        /// Устанавливает логгер
        /// </summary>
        public static void SetLogger( IEdLogger logger ) { _logger = logger; }
        public static void SetLogger( IEdLogger logger, bool isEnabled ) { _logger = logger; _isEnabled = isEnabled; }
        public static void SetIsEnabled( bool isEnabled ) { _isEnabled = isEnabled; }

        /// <summary>
        /// Записывает сообщение в основной лог, добавляя в начале имя проекта
        /// ed_pack хэштег. Пример: [ed_pack]: Какое-то сообщение.
        /// Не генерируется, если ExternalLogger.isEnabled==false
        /// </summary>
        internal static void Write( String msg, [CallerMemberName] String callerMemberName = "" ) {
            if( _isEnabled )
                _logger?.Write( "[ed_pack]: " + msg, callerMemberName );
        }

        /// <summary>
        /// Записывает сообщение в основной лог, добавляя в начале имя проекта
        /// ed_pack хэштег. Пример: [ed_pack]: Какое-то сообщение
        /// Генерируется всегда, даже если ExternalLogger.isEnabled==false
        /// </summary>
        internal static void WriteWithIgnore( String msg, [CallerMemberName] String callerMemberName = "" ) {
            _logger?.Write( "[ed_pack]: " + msg, callerMemberName );
        }
    }
}
