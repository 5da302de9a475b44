/*
 * Trace-level singleton logger whose NLog logger is named TraceLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class TraceLogger : LoggerBase<TraceLogger>
    {
    }
}
