/*
 * Maps a SentStatusKind to an icon path showing how far a send has got: created, not sent,
 * waiting, success, error or warning.
 */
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
            // Each of the six handled statuses has its own icon, and the file names carry prefixes
            // 0 to 5 in the order of the cases. A value of another type, null, or an unlisted
            // status breaks out and returns null. Example: SentStatusKind.Ожидаем returns
            // "/Images/2_waiting_16.png".
            switch (value)
            {
                case SentStatusKind sentStatusKind:

                    switch (sentStatusKind)
                    {
                        case SentStatusKind.Создана:
                            return "/Images/0_created_16.png";
                        case SentStatusKind.НеОтправлена:
                            return "/Images/1_notsent_16.png";
                        case SentStatusKind.Ожидаем:
                            return "/Images/2_waiting_16.png";
                        case SentStatusKind.Успешно:
                            return "/Images/3_success_16.png";
                        case SentStatusKind.Ошибочно:
                            return "/Images/4_witherr_16.png";
                        case SentStatusKind.Внимание:
                            return "/Images/5_warning_16.png";
                    }
                    break;
            }

            return null;
        }
    }
}
