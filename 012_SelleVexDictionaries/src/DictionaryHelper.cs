/*
 * Maps each dictionary kind to a JSON file named after its enum member in a Dictionary folder
 * under the work directory, then writes, reads or locates that file. Save creates the folder when
 * needed and replaces the file. Read and GetFilePath return quietly when the folder or file is
 * absent, so callers check the returned path or data instead of catching exceptions. All three go
 * through the private GetFullPath, so they agree on one file name per kind.
 */
using System;
using System.IO;
using System.Text;

using SelleVex.Parameters;

namespace SelleVex.Dictionaries
{
    /// <summary>
    /// The member names are used as file names exactly as written, so renaming a member changes
    /// which file is read and leaves data saved under the old name unused.
    /// </summary>
    public enum DictionaryTypeKind
    {
        AdminProc,
        AP_ShortName,
        DocTypes,
        FileTypes,
        FNSIServices,
        Organizations,
        [Obsolete]
        SOAdmited,
        UsvcService,
    }

    /// <summary>
    /// Свойства словарей
    /// </summary>
    public static class DictionaryHelper
    {
        private const string DICTIONARY_FOLDER_NAME = "Dictionary";

        #region public static members...

        /// <summary>
        /// jsonData is passed by ref but only read here; any existing file for the kind is deleted
        /// and replaced with the UTF-8 text.
        /// </summary>
        public static void Save(DictionaryTypeKind kind, ref string jsonData, out string pathTofile)
        {
            pathTofile = "";
            var dictFolderPath = GetDictionaryFolder();
            if (!Directory.Exists(dictFolderPath))
                Directory.CreateDirectory(dictFolderPath);

            var resultPath = GetFullPath(dictFolderPath, kind);

            if (File.Exists(resultPath))
                File.Delete(resultPath);
            File.WriteAllText(resultPath, jsonData, Encoding.UTF8);

            pathTofile = resultPath;
        }

        /// <summary>
        /// When the folder or file is missing, jsonData keeps the caller's value and pathTofile
        /// stays empty. A read failure sets jsonData to null, so callers that start with null can
        /// test it with string.IsNullOrEmpty.
        /// </summary>
        public static void Read(DictionaryTypeKind kind, ref string jsonData, out string pathTofile)
        {
            pathTofile = "";
            var dictFolderPath = GetDictionaryFolder();
            if (!Directory.Exists(dictFolderPath))
                return;
            var resultPath = GetFullPath(dictFolderPath, kind);
            try
            {
                if (File.Exists(resultPath))
                {
                    jsonData = File.ReadAllText(resultPath, Encoding.UTF8);
                    pathTofile = resultPath;
                }
            }
            catch { jsonData = null; }
        }

        /// <summary>
        /// Sets pathTofile only when the file already exists; otherwise it stays empty.
        /// </summary>
        public static void GetFilePath(DictionaryTypeKind kind, out string pathTofile)
        {
            pathTofile = "";
            var dictFolderPath = GetDictionaryFolder();
            if (!Directory.Exists(dictFolderPath))
                return;
            var resultPath = GetFullPath(dictFolderPath, kind);
            if (File.Exists(resultPath))
            {
                pathTofile = resultPath;
            }
        }

        /// <summary>
        /// Получение пути сохранения словарей
        /// </summary>
        /// <returns></returns>
        public static string GetDictionaryFolder()
        {
            return Path.Combine(SettingsStorage.WorkDir, DICTIONARY_FOLDER_NAME);
        }

        /// <summary>
        /// For DocTypes with work directory W this gives W\Dictionary\DocTypes.json, whether or not
        /// the file exists.
        /// </summary>
        public static string GetFullPath(DictionaryTypeKind kind)
        {
            var dictFolderPath = GetDictionaryFolder();
            var resultPath = GetFullPath(dictFolderPath, kind);
            return resultPath;
        }
        #endregion

        #region static parts...
        /// <summary>
        /// Получение полного пути к файлу словаря
        /// </summary>
        /// <param name="dictFolderPath"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        private static string GetFullPath(string dictFolderPath, DictionaryTypeKind kind)
        {
            string kindName = Enum.GetName(typeof(DictionaryTypeKind), kind);
            string path = Path.Combine(dictFolderPath, kindName + ".json");
            return path;
        }
        #endregion
    }
}
