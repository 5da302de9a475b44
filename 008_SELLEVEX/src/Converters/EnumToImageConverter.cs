/*
 * Maps a RequestStatus to the path of a status icon.
 */
using SelleVex.Enumerates;
using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование статуса запроса в изображение.</summary>
    internal sealed class EnumToImageConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Изображение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A positive answer gets the success icon and a negative answer gets the deny icon.
            // Every other RequestStatus, and any value that is not a RequestStatus (null
            // included), yields null. The success icon is the same file that
            // SentStatusToImageConverter returns for a successful send.
            switch (value)
            {
                case RequestStatus requestStatus:
                    switch (requestStatus)
                    {
                        case RequestStatus.Положительный_ответ:
                            return "/Images/3_success_16.png";
                        case RequestStatus.Отрицательный_ответ:
                            return "/Images/deny16.png";
                        default:
                            return null;
                    }
            }

            return null;
        }
    }
}
