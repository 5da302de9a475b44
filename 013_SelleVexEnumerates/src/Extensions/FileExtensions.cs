namespace SelleVex.Extensions {
    using System;
    using System.Globalization;
    using System.IO;

    public static class FileExtensions {
        /// <summary>
        /// Дата последнего изменения файла строкой
        /// </summary>
        public static String GetFileChangeDateAsString(String path) {
            return File.GetLastWriteTime(path).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Удаляет файл, если он есть; ошибки удаления не выпускает
        /// </summary>
        public static void Delete(this String path) {
            try {
                if (File.Exists(path)) File.Delete(path);
            }
            catch {
            }
        }
    }
}
