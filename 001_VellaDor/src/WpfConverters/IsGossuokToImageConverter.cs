/*
 * Gives the state-certificate icon URI only for a boolean true. False, null and any non-bool value
 * all give the other icon.
 */
using System;
using System.Globalization;
using DravoLio;

namespace VellaDor.WpfConverters
{
  internal sealed class IsGossuokToImageConverter : EdBaseConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if ((value is bool) && (bool) value)
      {
        return @"pack://application:,,,/VellaDor;component/Images/IsGosCert16.png";
      }
      return @"pack://application:,,,/VellaDor;component/Images/IsNotGosCert16.png";
    }
  }
}
