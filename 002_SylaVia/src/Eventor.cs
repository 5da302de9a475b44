using System;

namespace SylaVia
{
    public static class Eventor
    {
        /// <summary>
        /// Событие, которое генерируется пакетом SylaVia и перехватывается в других пакетах EdExpressService.exe
        /// </summary>
        public static event EventHandler<string> OnEvent;

        /// <summary>
        /// Вызывает событие. Используется только этим пакетом
        /// </summary>
        internal static void RaiseOnEvent( string e ) {
            Eventor.OnEvent?.Invoke( null, e );
        }
    }
}
