/*
 * Checks UpdateManager with a local update source. MakeSource builds a folder holding update.zip
 * and update.json, and the manager built on that folder compares the JSON version with that of the
 * UpdateManager assembly. With Major 99 the test expects an update that replaces a file in
 * Application.StartupPath and keeps the old copy under a "._" suffix. With Major 0 it expects no
 * update, and it expects an exception once the folder no longer exists. Cleanup runs in finally
 * blocks because the files are written beside the running tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using EdUpdater;
using Xunit;

namespace SELLEVEX.Tests.EdUpdater
{
    /// <summary>
    /// Обновление из локальной папки (update.json + update.zip); окну загрузки нужен дисплей (Xvfb)
    /// </summary>
    public class LocalUpdateTests
    {
        /// <summary>
        /// Only the "content" subfolder is zipped, so archive entries are bare file names that land
        /// directly in the startup folder.
        /// </summary>
        private static string MakeSource(int major, string fileName)
        {
            var src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var content = Path.Combine(src, "content");
            Directory.CreateDirectory(content);
            File.WriteAllText(Path.Combine(content, fileName), "новая версия");
            ZipFile.CreateFromDirectory(content, Path.Combine(src, "update.zip"));
            // The doubled braces are literal JSON braces inside the interpolated string. Only
            // Major varies between callers.
            File.WriteAllText(Path.Combine(src, "update.json"), $"{{\"Major\":{major},\"Minor\":0,\"ReleaseDate\":\"2027-01-01T00:00:00\",\"Changes\":\"тест\"}}");
            return src;
        }

        [Fact]
        public void NewerVersion_IsAvailable_FilesReplacedWithBackup()
        {
            var name = $"upd_{Guid.NewGuid():N}.txt";
            var src = MakeSource(99, name);
            // The target has the same name as the zip entry, so applying the update overwrites it.
            var target = Path.Combine(Application.StartupPath, name);
            File.WriteAllText(target, "старая версия");
            try
            {
                var um = new UpdateManager(AppForUpdate.SELLEVEX, typeof(UpdateManager).Assembly, false, src);

                Assert.True(um.IsUpdateAvail);
                Assert.True(um.DownloadUpdate());
                Assert.Equal("новая версия", File.ReadAllText(target));
                // The previous content is expected to survive in a copy named target plus "._".
                Assert.Equal("старая версия", File.ReadAllText(target + "._"));
            }
            finally
            {
                File.Delete(target);
                File.Delete(target + "._");
                // The download leaves an "Update" folder under the startup path. It is deleted
                // recursively here, and Directory.Delete throws if the folder is absent.
                Directory.Delete(Path.Combine(Application.StartupPath, "Update"), true);
                Directory.Delete(src, true);
            }
        }

        [Fact]
        public void SameVersion_NoUpdate_MissingFolder_Throws()
        {
            var src = MakeSource(0, "x.txt");
            try
            {
                var um = new UpdateManager(AppForUpdate.SELLEVEX, typeof(UpdateManager).Assembly, false, src);
                Assert.False(um.IsUpdateAvail);
                Assert.False(um.DownloadUpdate());
            }
            finally
            {
                Directory.Delete(src, true);
            }
            // Once the source folder is deleted, construction itself must throw.
            // Assert.Throws<Exception> requires exactly System.Exception, not a derived type.
            Assert.Throws<Exception>(() => new UpdateManager(AppForUpdate.SELLEVEX, typeof(UpdateManager).Assembly, false, src));
        }
    }
}
