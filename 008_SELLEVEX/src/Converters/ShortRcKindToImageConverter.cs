using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Конвертация направления перемещаемого документа.</summary>
    internal sealed class ShortRcKindToImageConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Изображение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case short value2:
                    switch (value2)
                    {
                        case 1:
                            return "/Images/RcIn.png";
                        case 3:
                            return "/Images/RcOut.png";
                    }

                    break;
            }

            return null;
        }
    }
}
