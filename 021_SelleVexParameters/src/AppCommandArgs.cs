namespace SelleVex.Parameters
{
    /// <summary>
    /// Глобальные настройки, доступные из командной строки.
    /// </summary>
    public static class AppCommandArgs
    {
        /// <summary>
        /// Проверять после запуска наличие ИПО на мобильном пере аппарате.
        /// </summary>
        public static bool SkipApkCheck { get; set; }

        /// <summary>
        /// Подавить отложенные задачи.
        /// </summary>
        public static bool SuppressTasks { get; set; }

        /// <summary>
        /// Включить режим разработчика.
        /// </summary>
        public static bool IsDevModeEnabled { get; set; }

        /// <summary>
        /// Запустить ИПО только в работу со сведениями по почте жителей.
        /// </summary>
        public static bool Kipp { get; set; }

        /// <summary>
        /// Логировать запросы.
        /// </summary>
        public static bool IsLogQueries { get; set; }

        /// <summary>
        /// Отображать в окне отправки все регистрации вне зависимости от того, есть ли на них право.
        /// </summary>
        public static bool ShowAllToSend { get; set; }

        /// <summary>
        /// Оффлайн режим БД, но с чтением констант в базе.
        /// </summary>
        public static bool OfflineMode { get; set; }

        /// <summary>
        /// Запретить создание резервных файлов в папке data.
        /// </summary>
        public static bool DisableBackFile { get; set; }

        /// <summary>
        /// Проверять ЭЦП входящих файлов через EdAgent (иначе - библиотекой Avest напрямую).
        /// </summary>
        public static bool UseEdAgent { get; set; }

        /// <summary>
        /// Количество на страницу
        /// </summary>
        public static int NCES_ElementsPerPage { get; set; } = 10;
    }
}
