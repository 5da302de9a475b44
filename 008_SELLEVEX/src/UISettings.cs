/*
 * Keeps the main window position and size in static properties. They default to 100, 100, 800 and
 * 600, and are persisted as Name=value lines in UISettings.txt next to the application's base
 * directory. Load should run before the window reads these values, and Save after it writes them
 * back.
 */
using SELLEVEX.View.Windows;
using System;
using System.IO;

namespace SELLEVEX
{
    internal static class UISettings
    {
        private static readonly string _filePath;

        public static double MainWndLeft
        {
            get;
            set;
        } = 100d;

        public static double MainWndTop
        {
            get;
            set;
        } = 100d;

        public static double MainWndWidth
        {
            get;
            set;
        } = 800d;

        public static double MainWndHeight
        {
            get;
            set;
        } = 600d;



        static UISettings()
        {
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UISettings.txt");
        }



        /// <summary>
        /// When the file is missing, the defaults stay. Lines whose text before the first '=' is
        /// not one of the four names are ignored, and a later line overrides an earlier one with
        /// the same name.
        /// </summary>
        public static void Load()
        {
            if (File.Exists(_filePath))
            {
                var lines = File.ReadAllLines(_filePath);

                foreach (var line in lines)
                {
                    var kv = line.Split('=');
                    switch (kv[0])
                    {
                        case nameof(MainWndLeft):
                            MainWndLeft = Convert.ToDouble(kv[1]);
                            break;
                        case nameof(MainWndTop):
                            MainWndTop = Convert.ToDouble(kv[1]);
                            break;
                        case nameof(MainWndWidth):
                            MainWndWidth = Convert.ToDouble(kv[1]);
                            break;
                        case nameof(MainWndHeight):
                            MainWndHeight = Convert.ToDouble(kv[1]);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the whole file with all four values, each written in the current culture's
        /// number format.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(_filePath, new[]
            {
                $"{nameof(MainWndLeft)}={MainWndLeft}",
                $"{nameof(MainWndTop)}={MainWndTop}",
                $"{nameof(MainWndWidth)}={MainWndWidth}",
                $"{nameof(MainWndHeight)}={MainWndHeight}",
            });
        }
    }
}
