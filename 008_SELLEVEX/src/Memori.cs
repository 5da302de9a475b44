/*
 * Reports the process's private memory in KB, and its growth since the previous report, to the
 * trace log and the debug output. The last reading is kept in one static field shared by all
 * callers, so the first report's growth equals the whole reading.
 */
using System;
using System.Diagnostics;
using SelleVex.Loggers;

namespace SELLEVEX
{
    static class Memori
    {
        // размер памяти
        private static long _lastMemUsage;
        /// <summary>
        /// Логирование размера занятой памяти
        /// </summary>
        /// <param name="source">источник вызова метода</param>
        /// <param name="forceCleanFirst">приказавть вначале очистить память или нет</param>
        public static void LogMemState(string source, bool forceCleanFirst)
        {
            if (forceCleanFirst)
            {
                // The second collection reclaims objects whose finalizers have just run.
                GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect();
            }
            long memUsed;
            using (var me = Process.GetCurrentProcess())
            {
                memUsed = me.PrivateMemorySize64 / 1024;
            }
            var diff = memUsed - _lastMemUsage;
            var memMessage = String.Format("Состояние памяти после '{0}': {1:n0} KB; прирост: {2:n0} KB", source, memUsed, diff);
            _lastMemUsage = memUsed;

            LoggerBase<TraceLogger>.Instance.Write(memMessage);
            Debug.WriteLine(memMessage);
        }
    }
}
