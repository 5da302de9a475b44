/*
 * Holds one settings object of type T, loaded from JSON and created on first use, in static state
 * that is separate for each closed T. The file is LocalApplicationData\ED\<appName>\Settings.json.
 * If nothing is loaded yet, reading Container calls Init with the calling assembly's name. Init
 * creates the folder if it is absent, then loads the file or falls back to a new T. Save and
 * LocateFile use the paths Init stored.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BraroRa
{
    public abstract class BaseBraroRa<T> where T : class, new()
    {
        private static string _filepath;

        private const string _filename = "Settings.json";

        private static string _fullpath;

        private static T _container;

        public static T Container
        {
            get
            {
                if (_container == null)
                {
                    // The folder name comes from the assembly whose code reads Container first,
                    // unless Init was called explicitly beforehand.
                    var asm = Assembly.GetCallingAssembly();
                    string appName = asm.GetName().Name;
                    Init(appName);
                }
                return _container;
            }
        }

        /// <summary>
        /// Обязательное условие для работы всех методов
        /// </summary>
        /// <param name="appName">Имя приложения</param>
        public static void Init(string appName)
        {
            var local = Environment.SpecialFolder.LocalApplicationData;
            string localpath = Environment.GetFolderPath(local);

            _filepath = Path.Combine(localpath, "ED", appName);
            if (!Directory.Exists(_filepath))
            {
                Directory.CreateDirectory(_filepath);
            }
            _fullpath = Path.Combine(_filepath, _filename);

            if (File.Exists(_fullpath))
            {
                string json = File.ReadAllText(_fullpath);
                try
                {
                    _container = JsonConvert.DeserializeObject<T>(json);
                    return;
                }
                catch
                {
                }
            }
            // Reached when the file is missing or its JSON failed to parse; the parse error is
            // dropped without any message.
            _container = new T();
        }

        public static void Save()
        {
            string json = JsonConvert.SerializeObject(_container, Formatting.Indented);
            File.WriteAllText(_fullpath, json);
        }

        /// <summary>
        /// Открывает папку с файлом настроек
        /// </summary>
        public static void LocateFile()
        {
            // Opens the containing folder rather than the settings file itself.
            Process.Start(_filepath);
        }
    }
}
