using System.IO;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Некоторые утилиты.
    /// </summary>
    public static class SettingsStorage
    {
        /// <summary>
        /// Рабочая папка ИПО.
        /// </summary>
        public static string WorkDir;

        private const string SettingsFileName = "SMDO.json";

        private const string SettingsFileNameB = "SMDO.json.bak";

        /// <summary>
        /// Полный путь до основного файла настроек.
        /// </summary>
        public static string FullPathTo_WorkJson;

        /// <summary>
        /// Полный путь до резервного файла настроек.
        /// </summary>
        public static string FullPathTo_BackJson;

        /// <summary>
        /// Установить рабочую дерикторию, создать её если она не создана.
        /// </summary>
        /// <param name="path"></param>
        public static void SetWorkDir(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            WorkDir = path;
            FullPathTo_WorkJson = Path.Combine(WorkDir, SettingsFileName);
            FullPathTo_BackJson = Path.Combine(WorkDir, SettingsFileNameB);
        }
    }
}
