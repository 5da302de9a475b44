/*
 * Trace-level singleton logger whose NLog logger is named DictionaryLogger.
 */
namespace SelleVex.Loggers
{
    public sealed class DictionaryLogger : LoggerBase<DictionaryLogger>
    {
    }
}
