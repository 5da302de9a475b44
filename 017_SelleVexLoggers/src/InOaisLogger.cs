/*
 * Trace-level singleton logger whose NLog logger is named InOaisLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class InOaisLogger : LoggerBase<InOaisLogger>
    {
    }
}
