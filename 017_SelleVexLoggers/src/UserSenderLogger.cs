/*
 * Trace-level singleton logger whose NLog logger is named UserSenderLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class UserSenderLogger : LoggerBase<UserSenderLogger>
    {
    }
}
