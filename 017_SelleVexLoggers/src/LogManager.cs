namespace SelleVex.Loggers
{
    public static class LogManager
    {
        public static void SetEnableTraceLog(bool value)
        {
            //Меняем настройки логирования только в случае, когда в конфигурации имеется хотя бы одно правило
            if (NLog.LogManager.Configuration.LoggingRules.Count > 0)
            {
                var rule = NLog.LogManager.Configuration.LoggingRules[0];
                if (value)
                    rule.EnableLoggingForLevel(NLog.LogLevel.Trace);
                else
                    rule.DisableLoggingForLevel(NLog.LogLevel.Trace);
                
                NLog.LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
