/*
 * Trace-level singleton logger whose NLog logger is named MelviliaSqlLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class MelviliaSqlLogger : LoggerBase<MelviliaSqlLogger>
    {
    }
}
