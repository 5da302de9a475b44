namespace SelleVex.Extensions {
    using System;
    using System.Globalization;

    public static class DateTimeExtensions {
        /// <summary>
        /// Дата строкой по маске (по умолчанию dd.MM.yyyy)
        /// </summary>
        public static String GetString(this DateTime source, String format = "dd.MM.yyyy") {
            return source.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Дата из строки, иначе defaultValue
        /// </summary>
        public static DateTime GetDateTime(this String source, DateTime defaultValue) {
            return DateTime.TryParse(source, out DateTime result) ? result : defaultValue;
        }

        /// <summary>
        /// Дата из строки, иначе null
        /// </summary>
        public static DateTime? GetDateTimeNullable(this String source) {
            return DateTime.TryParse(source, out DateTime result) ? result : null;
        }

        /// <summary>
        /// Дата выполнения для запроса пакетов маршрутизатора (yyyy-MM-dd), null остается null
        /// </summary>
        public static String ToDateExec(this DateTime? source) {
            return source?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
