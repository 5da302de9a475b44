using SelleVex.Enumerates;
using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Конвертация статуса отправки.</summary>
    internal sealed class SentStatusToImageConverter : BaseConverter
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
                case SentStatusKind sentStatusKind:

                    switch (sentStatusKind)
                    {
                        case SentStatusKind.out_created:
                            return "/Images/0_created_16.png";
                        case SentStatusKind.out_not_sent:
                            return "/Images/1_notsent_16.png";
                        case SentStatusKind.out_waiting:
                            return "/Images/2_waiting_16.png";
                        case SentStatusKind.out_success:
                            return "/Images/3_success_16.png";
                        case SentStatusKind.out_with_error:
                            return "/Images/4_witherr_16.png";
                        case SentStatusKind.out_warning:
                            return "/Images/5_warning_16.png";
                    }
                    break;
            }

            return null;
        }
    }
}
