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
            if (writeLog) TraceLogger.Instance.Write(message?.Replace("\r\n\r\n", " ")?.Replace("\r\n", " "), "Show");
            if (showDialog)
            {
                if (ntype == NotificationType.error) DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.MELVILIA_MSGBOX_ERR);
                if ((ntype == NotificationType.warning) || (ntype == NotificationType.display)) DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.MELVILIA_MSGBOX_WARN);
                if (ntype == NotificationType.information) DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.MELVILIA_MSGBOX_INFO);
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
            if (writeLog) TraceLogger.Instance.Write(message, "ShowCrit");

            if (critical)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() => MainWindow.Instance.ProcessExit(true, message));
                }
                catch { }
            }
        }

        private static void ShowNotify(string message, NotificationType ntype)
        {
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
