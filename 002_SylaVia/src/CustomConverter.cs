using System;
using GarbeVio;

namespace SylaVia
{

    /// <summary>
    /// Конвертирует строки из БД в соответствующие значения
    /// </summary>
    internal static class CustomConverter
    {
        /// <summary>
        /// Преобразует объект в строковое представление
        /// </summary>
        public static String ToString( dynamic source ) {
            return ( (String)Convert.ToString( source ) ).EmptyToNull();
        }

    }
}
