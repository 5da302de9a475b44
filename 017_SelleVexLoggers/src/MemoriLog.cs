using System;
using System.Diagnostics;

namespace SelleVex.Loggers
{
    public static class MemoriLog
    {
        private static long _lastMemUsage;

        /// <summary>
        /// Записывает строку с отчетом о потреблении памяти в лог трейсов
        /// </summary>
        /// <param name="source">Название места запуска замера потребления памяти</param>
        /// <param name="forceCleanFirst">TRUE - очистить память перед замером</param>
        public static void LogMemState(string source, bool forceCleanFirst)
        {
            if (forceCleanFirst)
            {
                //Крайне не рекомендую вообще пользоваться этой функциональностью, т.к. 
                //она является КРАЙНЕ погашающей производительность
                //финализаторы должны отработать, т.к. очищенная память 
                //без них может так и не освободиться
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }

            var proc = Process.GetCurrentProcess();
            long currentMem = proc.PrivateMemorySize64 / 1024;
            long difference = currentMem - _lastMemUsage;
            var info = String.Format("Состояние памяти после '{0}': {1:n0} KB; прирост: {2:n0} KB", source,
                currentMem, difference);
            _lastMemUsage = currentMem;
            TraceLogger.Instance.Write(info);
            Debug.WriteLine(info);
        }
    }
}
