/*
 * Maps each of the three VerifyIconKind values to its status icon URI: ok, error or warning. A
 * null, a value of another type or any other enum value falls through to the exception, so a
 * binding with such a value fails.
 */
using System;
using System.Globalization;
using DravoLio;

namespace VellaDor.WpfConverters
{
  /// <summary>
  /// конвертер для перевода статуса проказет в строку
  /// </summary>
  internal sealed class VerifyStatusToImageConverter : EdBaseConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is VerifyIconKind)
      {
        switch ((VerifyIconKind) value)
        {
          case VerifyIconKind.ok:
            return @"pack://application:,,,/VellaDor;component/Images/obj_statuses/status_ok.png";
          case VerifyIconKind.failed:
            return @"pack://application:,,,/VellaDor;component/Images/obj_statuses/status_er.png";
          case VerifyIconKind.childFailed:
            return @"pack://application:,,,/VellaDor;component/Images/obj_statuses/status_wr.png";
        }
      }
      throw new Exception("not realized");
    }
  }
}
