/*
 * Base for value converters in which both directions throw NotImplementedException until a
 * subclass overrides them. A converter used in a two-way binding must therefore also override
 * ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELLEVEX.Converters
{
    internal abstract class BaseConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
