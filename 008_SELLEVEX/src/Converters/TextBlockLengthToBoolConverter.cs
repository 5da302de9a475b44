using System;
using System.Globalization;
using System.Windows;

namespace SELLEVEX.Converters
{
    /// <summary>Конвертация длины текста в логическое значение.</summary>
    internal sealed class TextBlockLengthToBoolConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Логическое значение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value > 10)
                return true;

            return false;
        }
    }
}
