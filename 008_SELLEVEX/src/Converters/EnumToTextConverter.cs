using SelleVex.Enumerates;
using SelleVex.Extensions;
using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование вида запроса в текст.</summary>
    internal sealed class EnumToTextConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Строковое значение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value.ToString();

            if (value is RequestKind requestKind)
                text = EnumExtensions.GetShortDescription(requestKind);

            return text;
        }
    }
}
