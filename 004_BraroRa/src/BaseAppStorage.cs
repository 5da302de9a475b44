/*
 * Keeps one settings object of type T, loaded from a JSON file, in static state. Each closed type
 * T has its own path and container. Init must run first to set the file path; Load then fills the
 * shared container that Container returns, and Save writes it back. GetCopy and Save(T) read or
 * write the same file without touching the shared container.
 */
using GarbeVio;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace BraroRa
{
    public abstract class BaseAppStorage<T> where T : class, new()
    {
        public const string DEFAULT_SETT_NAME = "Settings.json";
        public static string Filepath { get; private set; }
        private static T _container;
        public static T Container
        {
            get
            {
                // Container throws until Load has run, even if Init has already set the path.
                var c = _container;
                if (c == null)
                    throw new Exception("Initialization and load required");
                return c;
            }
        }
        /// <summary>
        /// Обязательное условие для работы всех методов
        /// </summary>
        /// <param name="path">Папка с файлом</param>
        public static void Init(string path, string fileName = null)
        {
            // A null fileName falls back to DEFAULT_SETT_NAME, so Init(@"C:\App") gives
            // C:\App\Settings.json.
            Filepath = Path.Combine(path, fileName ?? DEFAULT_SETT_NAME);
        }
        public static T GetCopy()
        {
            if (File.Exists(Filepath))
            {
                string json = File.ReadAllText(Filepath);
                // Unlike Load, a malformed file throws from here instead of falling back to a new
                // instance.
                T copy = JsonConvert.DeserializeObject<T>(json);
                return copy;
            }
            else
            {
                return new T();
            }
        }
        public static void Load()
        {
            if (File.Exists(Filepath))
            {
                string json = File.ReadAllText(Filepath);
                try
                {
                    _container = JsonConvert.DeserializeObject<T>(json);
                    return;
                }
                catch (Exception ex)
                {
                    // After the error is shown, control falls through to the default instance
                    // below, so later Save calls overwrite the unreadable file.
                    EdMessageBox.ShowError(ex.Message, "Чтение настроек");
                }
            }
            _container = new T();
        }
        public static void Save()
        {
            string json = JsonConvert.SerializeObject(_container, Formatting.Indented);
            File.WriteAllText(Filepath, json);
        }
        /// <summary>
        /// Открывает файл с настройками
        /// </summary>
        public static void LocateFile() 
        {
            Process.Start(Filepath);
        }
        /// <summary>
        /// Writes the given object but leaves the shared container unchanged, so Container still
        /// returns the previously loaded values.
        /// </summary>
        public static void Save(T source)
        {
            string json = JsonConvert.SerializeObject(source, Formatting.Indented);
            File.WriteAllText(Filepath, json);
        }
    }
}
