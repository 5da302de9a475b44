/*
 * Holds a Major.Minor version, which can be set directly or parsed from the first two
 * dot-separated parts of a string.
 */
using System;

namespace EdModels
{
    /// <summary>
    /// Версия приложения или БД: Major.Minor
    /// </summary>
    public class AppVersionInfo : IVersionContainer
    {
        public int Major { get; set; }
        public int Minor { get; set; }

        public AppVersionInfo()
        {
        }

        public AppVersionInfo(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Из строки вида "17.2.x"
        /// </summary>
        public AppVersionInfo(string version)
        {
            // Empty parts are dropped and a part that does not parse leaves 0. For example,
            // "17.2.x" gives 17.2, "..5" gives 5.0, and null gives 0.0.
            string[] parts = (version ?? string.Empty).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && int.TryParse(parts[0], out int major)) Major = major;
            if (parts.Length > 1 && int.TryParse(parts[1], out int minor)) Minor = minor;
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}";
        }
    }
}
