using GarbeVio;
using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование значения перечисления в его описание.</summary>
    [Obsolete("GetDescription медленно работает")]
    internal sealed class EnumToDescriptionConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Описание.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Exts_General.GetDescription((Enum)value);
        }

        /// <summary>Метод преобразования значения цели в значение источника.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Тип перечисления.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Значение перечисления.</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            foreach (object item in Enum.GetValues(parameter as Type))
            {
                if (value.ToString() == Exts_General.GetDescription((Enum)item))
                    return item;
            }

            return null;
        }
    }
}
