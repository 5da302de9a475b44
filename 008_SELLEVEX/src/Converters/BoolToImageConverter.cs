/*
 * Maps a bool to an image path, for one case chosen by the converter parameter.
 */
using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование логического значения.</summary>
    internal sealed class BoolToImageConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Изображение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string a = parameter as string;

            // Only the parameter "DocKindIsDeleted" is handled: true gives the delete icon path
            // and false gives null. Any other parameter, or a value that is not a bool, falls
            // through to the empty string. Example: value true with that parameter returns
            // "/Images/Delete_16.png".
            if (a != null)
                switch (a)
                {
                    case "DocKindIsDeleted":
                        switch (value)
                        {
                            case bool flag:
                                return flag ? "/Images/Delete_16.png" : null;
                        }
                        break;
                }

            return "";
        }
    }
}
