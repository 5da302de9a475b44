/*
 * Checks the round trip of BaseAppStorage<Settings> through the nested Storage subclass, whose
 * members are reached statically. Init names a folder and file, Load fills Container, Save writes
 * it, and a second Load reads it back.
 */
using System;
using System.IO;
using BraroRa;
using Xunit;

namespace SELLEVEX.Tests.Base
{
    public class AppStorageTests
    {
        public sealed class Settings
        {
            public string CertFilter { get; set; }
        }

        private sealed class Storage : BaseAppStorage<Settings>
        {
        }

        // Так хранятся настройки выбора сертификата (001): CertSelectionSettings.json в выбранной папке
        [Fact]
        public void Settings_saved_in_the_chosen_folder_are_loaded_back()
        {
            // A new GUID folder holds no settings file yet, so the first Load leaves CertFilter
            // null.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            Storage.Init(dir, "CertSelectionSettings.json");
            Storage.Load();
            Assert.Null(Storage.Container.CertFilter);

            Storage.Container.CertFilter = "Иванов";
            Storage.Save();
            Storage.Load();

            Assert.Equal("Иванов", Storage.Container.CertFilter);
            Assert.Equal("Иванов", Storage.GetCopy().CertFilter);
            Assert.True(File.Exists(Path.Combine(dir, "CertSelectionSettings.json")));
            Directory.Delete(dir, true);
        }
    }
}
