/*
 * Checks the NLog-backed loggers by reading their files under LOGS in the test base directory. A
 * logger's line must reach its own file only, MemoriLog must write to the Trace log, and
 * LogManager.SetEnableTraceLog must stop and restart loggers that already exist.
 */
using System;
using System.IO;
using SelleVex.Loggers;
using Xunit;

namespace SELLEVEX.Tests.Base
{
    // Журналы пишутся через NLog.config, который 017 кладет в папку программы (здесь - папку тестов)
    public class LoggerTests
    {
        private static string ReadLog(string name)
        {
            // The file name is the logger name plus "Log.txt". A missing file reads as empty, so
            // DoesNotContain passes and Contains fails.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOGS", name + "Log.txt");
            if (!File.Exists(path)) return "";
            // FileShare.ReadWrite | FileShare.Delete lets the file be read while the logger still
            // holds it open.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Logger_writes_its_line_into_its_own_file_under_LOGS()
        {
            string mark = Guid.NewGuid().ToString();
            SenderLogger.Instance.Write(mark);

            // The line is expected to be prefixed with the calling method's name and ": ", and to
            // be absent from the Trace log.
            Assert.Contains(nameof(Logger_writes_its_line_into_its_own_file_under_LOGS) + ": " + mark, ReadLog("Sender"));
            Assert.DoesNotContain(mark, ReadLog("Trace"));
        }

        [Fact]
        public void Memory_state_goes_to_the_trace_log()
        {
            MemoriLog.LogMemState("проверка памяти", false);

            Assert.Contains("Состояние памяти после 'проверка памяти'", ReadLog("Trace"));
        }

        [Fact]
        public void Trace_switch_stops_and_resumes_loggers_already_in_use()
        {
            // Writing once before the switch ensures the logger is already in use when tracing is
            // turned off.
            DictionaryLogger.Instance.Write("start");
            string off = Guid.NewGuid().ToString(), on = Guid.NewGuid().ToString();
            try
            {
                LogManager.SetEnableTraceLog(false);
                DictionaryLogger.Instance.Write(off);
            }
            finally
            {
                // Tracing is re-enabled in finally, so a failure cannot leave logging off for
                // later tests.
                LogManager.SetEnableTraceLog(true);
            }
            DictionaryLogger.Instance.Write(on);

            string text = ReadLog("Dictionary");
            Assert.DoesNotContain(off, text);
            Assert.Contains(on, text);
        }
    }
}
