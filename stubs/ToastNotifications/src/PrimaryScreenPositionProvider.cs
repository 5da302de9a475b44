/*
 * Stand-in of ToastNotifications.Position (the library is not served): stacks the open toasts in a corner
 * of the primary screen's work area, the newest nearest the corner, offsetX/offsetY away from its edges.
 */
using System.Collections.Generic;
using System.Windows;

namespace ToastNotifications.Position
{
    public enum Corner
    {
        BottomRight
    }

    public sealed class PrimaryScreenPositionProvider
    {
        private readonly double _offsetX;
        private readonly double _offsetY;

        public PrimaryScreenPositionProvider(Corner corner, double offsetX, double offsetY)
        {
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        internal void Arrange(IList<Window> windows)
        {
            Rect area = SystemParameters.WorkArea;
            double bottom = area.Bottom - _offsetY;
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                Window window = windows[i];
                window.Left = area.Right - _offsetX - window.ActualWidth;
                window.Top = bottom - window.ActualHeight;
                bottom = window.Top - _offsetY;
            }
        }
    }
}
