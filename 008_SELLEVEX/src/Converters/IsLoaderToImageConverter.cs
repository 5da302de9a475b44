using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование выбора формирователя отправки.</summary>
    internal sealed class IsLoaderToImageConverter : BaseConverter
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
                case bool value2:
                    return value2 ? "/Images/IamLoader_16.png" : "/Images/NotLoader_16.png";
            }

            return null;
        }
    }
}
