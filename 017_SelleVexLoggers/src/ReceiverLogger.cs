/*
 * Trace-level singleton logger whose NLog logger is named ReceiverLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class ReceiverLogger : LoggerBase<ReceiverLogger>
    {
    }
}
