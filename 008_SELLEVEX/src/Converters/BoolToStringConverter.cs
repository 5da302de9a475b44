using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование логического значения.</summary>
    internal class BoolToStringConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Строковое значение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case bool value2:
                    if (value2)
                        return "+";
                    break;
            }

            return "";
        }
    }
}
