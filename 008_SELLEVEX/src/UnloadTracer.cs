/*
 * Writes a message to the shared trace logger, prefixed with the name of the calling member.
 */
using SelleVex.Loggers;
using System.Runtime.CompilerServices;

namespace SELLEVEX
{
    internal static class UnloadTracer
    {
        public static void Write(string msg, [CallerMemberName] string callerMemberName = null)
        {
            TraceLogger.Instance.Write(callerMemberName + ": " + msg);
        }
    }
}
