/*
 * Maps a PackageTypeKind to the icon path for that kind of package: addressee receipt, document or
 * router receipt.
 */
using SelleVex.Enumerates;
using System;
using System.Globalization;

namespace SELLEVEX.Converters
{
    /// <summary>Преобразование значений Enum PackageTypeKind в изображения.</summary>
    internal sealed class PackageKindToImageConverter : BaseConverter
    {
        /// <summary>Метод преобразования значения источника в значение цели.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Преобразуемый тип.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="culture">Культура.</param>
        /// <returns>Изображение.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type, null, or a PackageTypeKind with no case here leaves through
            // the break and returns null. Example: PackageTypeKind.Документ returns
            // "/Images/Document_16.png".
            switch (value)
            {
                case PackageTypeKind packageTypeKind:
                    switch (packageTypeKind)
                    {
                        case PackageTypeKind.КвитанцияАдресата:
                            return "/Images/Ack_16.png";
                        case PackageTypeKind.Документ:
                            return "/Images/Document_16.png";
                        case PackageTypeKind.КвитанцияМаршрутизатора:
                            return "/Images/RouterAck_16.png";
                    }
                    break;
            }

            return null;
        }
    }
}
