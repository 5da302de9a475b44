/*
 * Trace-level singleton logger whose NLog logger is named DataCleaningLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class DataCleaningLogger : LoggerBase<DataCleaningLogger>
    {
    }
}
