/*
 * Trace-level singleton logger whose NLog logger is named OutOaisLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class OutOaisLogger : LoggerBase<OutOaisLogger>
    {
    }
}
