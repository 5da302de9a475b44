/*
 * Trace-level singleton logger whose NLog logger is named SenderLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class SenderLogger : LoggerBase<SenderLogger>
    {
    }
}
