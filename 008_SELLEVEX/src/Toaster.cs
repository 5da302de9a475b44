/*
 * Routes user-facing messages to a notification popup invoked on the WPF dispatcher thread,
 * optionally writing them to the trace log. The first Show overload can also open a modal dialog,
 * and ShowCrit can ask the main window to exit. Each public method shows the notification first,
 * then logs, then shows the dialog or exits.
 */
using System;
using SelleVex.Loggers;
using SelleVex.UI.MessageBox;
using SELLEVEX.View.Windows;
using System.Windows;

namespace SELLEVEX
{
    public static class Toaster
	{

        public static void Show(string message, bool writeLog = false, NotificationType ntype = NotificationType.Info, bool showDialog = false)
		{
            ShowNotify(message, ntype);
            // Line breaks become single spaces for the log, double pairs first, so "a\r\n\r\nb"
            // logs as "a b" rather than "a  b".
            if (writeLog) TraceLogger.Instance.Write(message?.Replace("\r\n\r\n", " ")?.Replace("\r\n", " "), "Show");
            if (showDialog)
            {
                if (ntype == NotificationType.Error) DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Error);
                // Success uses the Warning dialog style.
                if ((ntype == NotificationType.Warning) || (ntype == NotificationType.Success)) DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning);
                if (ntype == NotificationType.Info) DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Information);
            }
		}

        public static void Show(string message, bool writeLog, NotificationType ntype, int timeout)
        {
            ShowNotify(message, ntype, timeout);
            if (writeLog) TraceLogger.Instance.Write(message?.Replace("\r\n\r\n", " ")?.Replace("\r\n", " "), "Show");
        }

        public static void ShowCrit(string message, bool writeLog, bool critical, NotificationType ntype)
        {
            ShowNotify(message, ntype);
            // Unlike Show, the logged text keeps its line breaks.
            if (writeLog) TraceLogger.Instance.Write(message, "ShowCrit");

            if (critical)
            {
                try
                {
                    // Invoke blocks until ProcessExit returns on the UI thread; any exception is
                    // discarded.
                    Application.Current.Dispatcher.Invoke(() => MainWindow.Instance.ProcessExit(true, message));
                }
                catch { }
            }
        }

        private static void ShowNotify(string message, NotificationType ntype)
        {
            // Dispatch errors are swallowed, so a failed popup never reaches the caller.
            try
            {
                if(Application.Current != null) Application.Current.Dispatcher.Invoke(() => Notificator.ShowNotify(ntype, message));
            }
            catch { }
        }

        private static void ShowNotify(string message, NotificationType ntype, int timeout)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() => Notificator.ShowNotify(ntype, message, timeout));
            }
            catch { }
        }
    }
}
