/*
 * Stand-in of the toast view of the ToastNotifications library: a borderless topmost window with the
 * message text on a background of the message kind's colour; a click closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToastNotifications
{
    internal enum ToastKind
    {
        Information,
        Success,
        Warning,
        Error
    }

    internal sealed class ToastWindow : Window
    {
        public ToastWindow(ToastKind kind, string message, double width)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Width = width > 0 ? width : 300;
            SizeToContent = SizeToContent.Height;
            Background = new SolidColorBrush(GetColor(kind));
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.White,
                Margin = new Thickness(10)
            };
            MouseLeftButtonUp += (s, e) => Close();
        }

        private static Color GetColor(ToastKind kind)
        {
            switch (kind)
            {
                case ToastKind.Error:
                    return Color.FromRgb(0xC0, 0x39, 0x2B);
                case ToastKind.Warning:
                    return Color.FromRgb(0xD3, 0x84, 0x00);
                case ToastKind.Success:
                    return Color.FromRgb(0x2E, 0x8B, 0x57);
                default:
                    return Color.FromRgb(0x2C, 0x5F, 0x8A);
            }
        }
    }
}
