/*
 * Stand-in of ToastNotifications.Notifier (the library is not served): shows each message as a small
 * topmost popup window, keeps at most the configured number open (the oldest closes first), closes each
 * after the configured lifetime or on a click, and stacks the open ones at the configured corner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications
{
    public class Notifier
    {
        private readonly NotifierConfiguration _configuration = new NotifierConfiguration();
        private readonly List<Window> _windows = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configureAction(_configuration);
        }

        internal void Show(ToastKind kind, string message)
        {
            Dispatcher dispatcher = _configuration.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() => ShowNow(kind, message)));
        }

        private void ShowNow(ToastKind kind, string message)
        {
            var supervisor = _configuration.LifetimeSupervisor;
            while (supervisor != null && _windows.Count > 0 && _windows.Count >= supervisor.MaximumCount)
                _windows[0].Close();

            var window = new ToastWindow(kind, message, _configuration.DisplayOptions.Width);
            window.Closed += (s, e) =>
            {
                _windows.Remove(window);
                Arrange();
            };
            _windows.Add(window);

            if (supervisor != null)
            {
                var timer = new DispatcherTimer { Interval = supervisor.NotificationLifetime };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    window.Close();
                };
                timer.Start();
            }

            window.Show();
            Arrange();
        }

        private void Arrange()
        {
            _configuration.PositionProvider?.Arrange(_windows);
        }
    }
}
