/*
 * Gathers log files from a folder tree into a new temporary folder, zips them and can open the
 * result in the shell. Both collect methods follow the same steps: a GUID-named folder under
 * tempFolder holds a dated subfolder, and undated *Log.txt files plus files suffixed with the
 * previous month's yyyy-MM are copied into it. The subfolder is then zipped beside itself.
 * GetUniqueTargetPath keeps same-named files from different subfolders apart. ClearOldLogs deletes
 * dated .txt logs and keeps the previous month's Log_ file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GarbeVio
{
    /// <summary>
    /// Фнкции работы с файлами логов
    /// </summary>
    public sealed class EdLogFilesManager
    {
        /// <summary>
        /// Собрать файлы логов за текущий и предыдущий месяцы и показать в новом проводнике
        /// </summary>
        /// <param name="logsRootFolder"></param>
        /// <param name="tempFolder">Каталог для временных файлов (временная папка системы)</param>
        public static void CollectCurrentAndPreviousMonthLogs(string logsRootFolder, string tempFolder)
        {
            // A new GUID folder for each call keeps repeated runs from colliding with earlier
            // copies or archives.
            string tempTargetFolder = Path.Combine(tempFolder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempTargetFolder);
            string logsZipFolder = Path.Combine(tempTargetFolder, "Логи_на_" + DateTime.Today.ToShortDateString());
            Directory.CreateDirectory(logsZipFolder);

            // Основной лог
            string[] filepaths = Directory.GetFiles(logsRootFolder, @"*Log.txt", SearchOption.AllDirectories);
            foreach (var filepath in filepaths)
            {
                File.Copy(filepath, GetUniqueTargetPath(logsZipFolder, Path.GetFileName(filepath)));
            }

            // За последние два месяца
            string year_month = DateTime.Today.AddMonths(-1).ToString("yyyy-MM"); 
            filepaths = Directory.GetFiles(logsRootFolder, @"*" + year_month + ".txt", SearchOption.AllDirectories);
            foreach (var filepath in filepaths)
            {
                File.Copy(filepath, GetUniqueTargetPath(logsZipFolder, Path.GetFileName(filepath)));
            }
            // The archive is written next to the subfolder inside tempTargetFolder, so the opened
            // folder shows both the copied files and the .zip.
            ZipFile.CreateFromDirectory(logsZipFolder, logsZipFolder + ".zip");
            System.Diagnostics.Process.Start(tempTargetFolder);
        }

        /// <summary>
        /// Собрать файлы логов за текущий и предыдущий месяцы и показать в новом проводнике
        /// </summary>
        /// <param name="logsRootFolder"></param>
        /// <param name="tempFolder"></param>
        /// <param name="forUpload">Предназначены ли архивы для отправки на сервер? Если нет, то папка с архивом открывается в проводнике</param>
        /// <param name="zipPath"></param>
        public static void CollectCurrentAndPreviousMonthLogsV2(string logsRootFolder, string tempFolder, bool forUpload, out string zipPath)
        {
            string tempTargetFolder = Path.Combine(tempFolder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempTargetFolder);
            string logsZipFolder = Path.Combine(tempTargetFolder, "Логи_на_" + DateTime.Today.ToShortDateString());
            Directory.CreateDirectory(logsZipFolder);

            // Основной лог
            string[] filepaths = Directory.GetFiles(logsRootFolder, @"*Log.txt", SearchOption.AllDirectories);
            foreach (var filepath in filepaths)
            {
                File.Copy(filepath, GetUniqueTargetPath(logsZipFolder, Path.GetFileName(filepath)));
            }

            // За последние два месяца
            string year_month = DateTime.Today.AddMonths(-1).ToString("yyyy-MM"); 
            filepaths = Directory.GetFiles(logsRootFolder, @"*" + year_month + ".txt", SearchOption.AllDirectories);
            foreach (var filepath in filepaths)
            {
                File.Copy(filepath, GetUniqueTargetPath(logsZipFolder, Path.GetFileName(filepath)));
            }
            // zipPath is the path the archive is written to on the next line. With forUpload true
            // nothing is opened, and the caller gets only this path.
            zipPath = logsZipFolder + ".zip";
            ZipFile.CreateFromDirectory(logsZipFolder, logsZipFolder + ".zip");

            if (!forUpload)
            {
                System.Diagnostics.Process.Start(tempTargetFolder);
            }
        }

        private static string GetUniqueTargetPath(string folder, string fileName)
        {
            string target = Path.Combine(folder, fileName);
            // Appends _1, _2 and so on before the extension until a free name is found. If Log.txt
            // is already copied, the next Log.txt becomes Log_1.txt, and the one after that
            // Log_2.txt.
            for (int i = 1; File.Exists(target); i++)
            {
                target = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + "_" + i + Path.GetExtension(fileName));
            }
            return target;
        }

        /// <summary>
        /// Очистить старые логи
        /// </summary>
        /// <param name="logsRootFolder"></param>
        public static void ClearOldLogs(string logsRootFolder)
        {
            string year_month = DateTime.Today.AddMonths(-1).ToString("yyyy-MM"); 
            // Only names ending in four digits, a hyphen, two digits and .txt are candidates.
            // Undated files such as those matched by *Log.txt are therefore never touched.
            string[] not_deleted_logs_paths = Directory.GetFiles(logsRootFolder, @"*.txt", SearchOption.AllDirectories)
                .Where(f =>{ return Regex.IsMatch(Path.GetFileName(f), @".*\d{4}-\d{2}\.txt$"); }).ToArray();

            foreach (string logfilepath in not_deleted_logs_paths)
            {
                // Every dated file is deleted except one whose name ends with Log_ plus the
                // previous month's yyyy-MM, so dated files from the current month or from older
                // months are removed.
                if (!logfilepath.EndsWithIgnoreCase("Log_" + year_month + ".txt"))
                {
                    try
                    {
                        // Failures such as a locked file are ignored, so the loop still tries the
                        // remaining files.
                        File.Delete(logfilepath);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
