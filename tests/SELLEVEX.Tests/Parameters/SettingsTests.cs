/*
 * Writes the shared settings to a temporary work directory and reads them back, and checks the
 * license messages for keys the checker cannot accept. The settings test goes through one
 * sequence: save, then read into a fresh object, then read again with the work JSON broken and
 * then deleted. Both fallback reads still succeed from the backup copy that SaveToFile left. The
 * collection attribute keeps it from running alongside other classes that change the static
 * SharedSettings.
 */
using System;
using System.IO;
using System.Text;
using SelleVex.Parameters;
using SylaVia;
using Xunit;

namespace SELLEVEX.Tests.Parameters
{
    [Collection("SharedSettings")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsFile_WrittenAndReadBack_PasswordDecrypts()
        {
            // A long Cyrillic password, so the save and read round trip covers non-ASCII text of
            // some length.
            const string password = "Пароль к БД ИПО длиннее одного блока шифра";
            // A unique temp directory per run keeps the written files away from real settings and
            // from other runs.
            SettingsStorage.SetWorkDir(Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N")));
            SharedSettings.ApplyNew();
            SharedSettings.Current.SedIsGrafApi = DbApi.graf;
            SharedSettings.Current.CurrentOrganizationId = "org123";
            SharedSettings.Current.SetMelviliaDatabasePassword(password);
            SharedSettings.SaveToFile(false);
            // DbApi.graf is written to the JSON as a number, and this test expects that number to
            // be 2.
            Assert.Contains("\"SedIsGrafApi\": 2", File.ReadAllText(SettingsStorage.FullPathTo_WorkJson));

            // ApplyNew comes before every read, so the values checked afterwards are the ones
            // ReadFromFile loaded.
            SharedSettings.ApplyNew();
            Assert.True(SharedSettings.ReadFromFile(false));
            Assert.Equal(DbApi.graf, SharedSettings.Current.SedIsGrafApi);
            Assert.Equal(password, SharedSettings.Current.GetMelviliaDatabasePassword());

            // испорченный рабочий файл: читается резервная копия
            File.WriteAllText(SettingsStorage.FullPathTo_WorkJson, "{");
            // A lone "{" cannot be parsed, yet ReadFromFile must still return true and the
            // organization id, as must ReadSettingsDirect.
            SharedSettings.ApplyNew();
            Assert.True(SharedSettings.ReadFromFile(false));
            Assert.Equal("org123", SharedSettings.Current.CurrentOrganizationId);
            Assert.Equal("org123", SharedSettings.ReadSettingsDirect().CurrentOrganizationId);

            // без рабочего файла читается резервная копия
            File.Delete(SettingsStorage.FullPathTo_WorkJson);
            SharedSettings.ApplyNew();
            Assert.True(SharedSettings.ReadFromFile(false));
            Assert.Equal("org123", SharedSettings.Current.CurrentOrganizationId);
        }

        [Fact]
        public void LicenceCheck_RefusesKeyItCannotVerify()
        {
            // Each call differs in one input: no key, empty organization, a date of yesterday, or
            // a well-formed but foreign key.
            Assert.Equal("Данная копия программы не лицензирована!", LicenseChecker.CheckLicense(null, null, "org123"));
            Assert.StartsWith("Не удалось проверить лицензию", LicenseChecker.CheckLicense("key", DateTime.Today, ""));
            Assert.StartsWith("Лицензия недействительна: срок", LicenseChecker.CheckLicense("key", DateTime.Today.AddDays(-1), "org123"));

            // This key has a Base64 shape and a date and organization that match the arguments,
            // and it is still refused; the two flags stay false.
            var notOurKey = Convert.ToBase64String(Encoding.UTF8.GetBytes("31.12.2099 org123 a b c d e f g h i k ....."));
            Assert.StartsWith("Лицензия недействительна: проверьте", LicenseChecker.CheckLicense(notOurKey, new DateTime(2099, 12, 31), "org123"));
            Assert.False(LicenseChecker.Contains_Data);
            Assert.False(LicenseChecker.Contains_OAIS_ANY);
        }
    }
}
