/*
 * Converts a nullable check outcome into a pack URI string for a status icon. True gives the OK
 * image and false gives the error image. A null or any non-bool value gives the warning image.
 */
using DravoLio;
using System;
using System.Globalization;

namespace VellaDor.WpfConverters
{
  /// <summary>
  /// конвертер для перевода статуса проказет в строку
  /// </summary>
  internal sealed class AvVerifyStatusToImageConverter : EdBaseConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool)
      {
        var result = (bool) value;
        if (!result)
        {
          return @"pack://application:,,,/VellaDor;component/Images/obj_statuses/status_er.png";
        }
        return @"pack://application:,,,/VellaDor;component/Images/obj_statuses/status_ok.png";
      }
      return @"pack://application:,,,/VellaDor;component/Images/obj_statuses/status_wr.png";
    }
  }
}
