namespace SelleVex.Extensions {
    using System;
    using System.IO;

    public static class DirectoryExtensions {
        /// <summary>
        /// Папка данных приложения в профиле пользователя: %APPDATA%\MELVILIA_GSP_2.9
        /// </summary>
        public static String GetAppLocalFolder() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MELVILIA_GSP_2.9");
        }

        /// <summary>
        /// Временная папка
        /// </summary>
        public static String GetAppTempFolder() {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Удаляет папку, если она есть; ошибки удаления не выпускает
        /// </summary>
        public static void Delete(String path, Boolean recursive) {
            try {
                if (Directory.Exists(path)) Directory.Delete(path, recursive);
            }
            catch {
            }
        }
    }
}
