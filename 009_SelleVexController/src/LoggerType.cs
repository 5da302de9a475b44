namespace SelleVex.Controller
{
    public enum LoggerType
    {
        /// <summary>
        /// SmartDocs
        /// </summary>
        trace_log,
        /// <summary>
        /// Пользовательские
        /// </summary>
        usrsnd_log,
        /// <summary>
        /// Приемные
        /// </summary>
        receiv_log,
        /// <summary>
        /// Внутренние ОАИС
        /// </summary>
        in_oais_log,
        /// <summary>
        /// Отправка в ОАИС
        /// </summary>
        sender_log
    }
}
