/*
 * Trace-level singleton logger whose NLog logger is named NoticeLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class NoticeLogger : LoggerBase<NoticeLogger>
    {
    }
}
