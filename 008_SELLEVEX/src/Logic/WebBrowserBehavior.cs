/*
 * Attached property that makes WebBrowser navigation bindable. WebBrowser.Source is a plain
 * property, so the change callback forwards each new BindableSource value to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SELLEVEX.Logic
{
    internal class WebBrowserBehavior
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(Uri), typeof(WebBrowserBehavior), new PropertyMetadata(null, OnBindableSourceChanged));

        public static Uri GetBindableSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        private static void OnBindableSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null Uri on a WebBrowser is forwarded, so setting null leaves the current
            // page loaded.
            if (d is WebBrowser webBrowser && e.NewValue is Uri uri)
            {
                webBrowser.Source = uri;
            }
        }
    }
}
