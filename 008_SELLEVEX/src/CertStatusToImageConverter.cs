/*
 * Maps a boolean certificate status to an image path for one-way bindings. True gives the OK icon,
 * false the other icon, and any non-bool value an empty string, which shows no image.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELLEVEX
{
    public class CertStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var val = (bool)value;

                return val == true ? "/Images/CertOK_24.png" : "/Images/CertEX_24.png";
            }
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
