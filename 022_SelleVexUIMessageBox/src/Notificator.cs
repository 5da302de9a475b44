/*
 * Shows toast notifications in the bottom-right corner of the primary screen using the
 * ToastNotifications library. Two notifiers are cached in static fields and rebuilt only when
 * their lifetime in minutes changes. One follows SharedSettings.Current.NotificationTimeout and
 * keeps at most 3 toasts; the other takes its timeout per call and keeps up to 50. Every message
 * gets a fixed title block in front and is shown through the application's dispatcher.
 */
using System;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using SelleVex.Parameters;

namespace SelleVex.UI.MessageBox
{
	public static class Notificator
	{
		private static Notifier _notifier;
		/// <summary>
		/// Lifetime the cached notifier was built with; a mismatch with the current value triggers
		/// a rebuild.
		/// </summary>
		private static int _notifierMinutes;
		private static Notifier _timeoutNotifier;
		private static int _timeoutNotifierMinutes;
		private static readonly string _notifyTitle;
  
		static Notificator()
		{
			_notifyTitle = "\r\nИПО СМДО\r\n\r\n";
  }

		public static void ShowNotify(NotificationType type, string message)
		{
			try
			{
				// A timeout of zero turns these toasts off. If the setting changes from 5 to 10,
				// the next call rebuilds the notifier and later calls reuse it.
				if (SharedSettings.Current.NotificationTimeout == 0) return;

				if (_notifier == null || _notifierMinutes != SharedSettings.Current.NotificationTimeout)
				{
					_notifierMinutes = SharedSettings.Current.NotificationTimeout;
					_notifier = new Notifier(cfg =>
					{
						cfg.PositionProvider = new PrimaryScreenPositionProvider(Corner.BottomRight, 10, 10);
						cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromMinutes(SharedSettings.Current.NotificationTimeout),
      MaximumNotificationCount.FromCount(3));
						cfg.DisplayOptions.Width = 300;
						// Toasts go through Application.Current's dispatcher, so they are created
						// on the UI thread whichever thread calls.
						cfg.Dispatcher = Application.Current.Dispatcher;
					});
				}

				switch (type)
				{
					case NotificationType.Error:
						_notifier.ShowError(_notifyTitle + message + "\r\n");
						break;
					case NotificationType.Info:
						_notifier.ShowInformation(_notifyTitle + message + "\r\n");
						break;
					case NotificationType.Success:
						_notifier.ShowSuccess(_notifyTitle + message + "\r\n");
						break;
					case NotificationType.Warning:
						_notifier.ShowWarning(_notifyTitle + message + "\r\n");
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		public static void ShowNotify(NotificationType type, string message, int timeout)
		{
			// Unlike the overload above, this one lets exceptions reach the caller.
			if (timeout == 0) return;

			if (_timeoutNotifier == null || _timeoutNotifierMinutes != timeout)
			{
				_timeoutNotifierMinutes = timeout;
				_timeoutNotifier = new Notifier(cfg =>
				{
					cfg.PositionProvider = new PrimaryScreenPositionProvider(Corner.BottomRight, 10, 10);
					cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromMinutes(timeout), MaximumNotificationCount.FromCount(50));
     cfg.DisplayOptions.Width = 300;
					cfg.Dispatcher = Application.Current.Dispatcher;
				});
			}

			switch (type)
			{
				case NotificationType.Error:
					_timeoutNotifier.ShowError(_notifyTitle + message + "\r\n");
					break;
				case NotificationType.Info:
					_timeoutNotifier.ShowInformation(_notifyTitle + message + "\r\n");
					break;
				case NotificationType.Success:
					_timeoutNotifier.ShowSuccess(_notifyTitle + message + "\r\n");
					break;
				case NotificationType.Warning:
					_timeoutNotifier.ShowWarning(_notifyTitle + message + "\r\n");
     break;
			}
		}
	}
}
