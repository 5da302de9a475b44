/*
 * Abstract IValueConverter base whose Convert and ConvertBack both throw NotImplementedException,
 * so a subclass overrides only the direction its bindings use.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DravoLio
{
    /// <summary>
    /// Базовый конвертер: наследник переопределяет нужное направление
    /// </summary>
    public abstract class EdBaseConverter : IValueConverter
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
