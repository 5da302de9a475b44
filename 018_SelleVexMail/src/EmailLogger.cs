/*
 * Appends text lines to dated log files in a MAIL subfolder of the shared logs folder, with
 * separate files for incoming and outgoing mail. Each call opens its file, appends one line and
 * closes it, so no writer state is kept between calls.
 */
using System;
using System.IO;
using SelleVex.Parameters;

namespace SelleVex.Mail
{
    /// <summary>
    /// Журналирование почты
    /// </summary>
    public static class EmailLogger
    {
        /// <summary>
        /// Записать информацию в журнал входящей почты
        /// </summary>
        public static void WriteEmailInLog(string message)
        {
            // The local date in yyyy-MM-dd form starts a new file each day.
            string esmdInboxLogPath = Path.Combine(SharedSettings.FolderLogs, "MAIL",
                $@"Mail_In_Log_{DateTime.Now:yyyy-MM-dd}.txt");
            // Passing true appends and creates a missing file, but StreamWriter throws if the MAIL
            // folder does not exist.
            using (var esmdLogger = new StreamWriter(esmdInboxLogPath, true))
            {
                esmdLogger.WriteLine(message);
            }
        }

        /// <summary>
        /// Записать информацию в журнал исходящей почты
        /// </summary>
        public static void Write_Sender_Log(string message)
        {
            string esmdSenderLogPath = Path.Combine(SharedSettings.FolderLogs, "MAIL",
                $@"Mail_Out_Log_{DateTime.Now:yyyy-MM-dd}.txt");
            using (var esmdSenderLogger = new StreamWriter(esmdSenderLogPath, true))
            {
                // Only outgoing entries get a local timestamp prefix.
                esmdSenderLogger.WriteLine($"{DateTime.Now}: {message}");
            }
        }
    }
}
