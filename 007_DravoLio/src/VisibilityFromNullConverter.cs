/*
 * Binding converter, one way only, that collapses an element while the bound value is null and
 * shows it otherwise.
 */
using System;
using System.Globalization;
using System.Windows;

namespace DravoLio
{
    /// <summary>
    /// null -> Collapsed, иначе Visible
    /// </summary>
    public sealed class VisibilityFromNullConverter : EdBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
