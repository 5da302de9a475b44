using System;
using System.Globalization;
using System.Windows;

namespace SELLEVEX.Converters
{
    /// <summary>Обратное преобразование логического значения.</summary>
    internal sealed class BoolToVisibilityInverseConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Видимость.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case bool value2:
                    if (value2)
                        return Visibility.Collapsed;
                    break;
                default:
                    return Visibility.Visible;
            }

            return Visibility.Visible;
        }
    }
}
