/*
 * Each test calls a static SED helper directly with hand-built input (parsed JSON, version
 * strings, a temp ini file or an API kind) and checks its result or the exception it throws. No
 * fixture or shared state links the tests.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using SylaVia;
using Xunit;

namespace SELLEVEX.Tests.SylaVia
{
    /// <summary>
    /// Правила, на которых стоят задания СЭД и которые работают без сервера: ошибки ответов GraphQL,
    /// сравнение версии БД СЭД, разбор Office.ini, выбор провайдера по виду API
    /// </summary>
    public class SedRulesTests
    {
        [Fact]
        public void ProcessRequestErrors_JoinsMessagesOfErrorsArray()
        {
            // A response with no `errors` key passes without an exception.
            ErrorsProcessor.ProcessRequestErrors(JToken.Parse("{\"data\":{\"getDocRc\":null}}"));
            var ex = Assert.Throws<Exception>(() => ErrorsProcessor.ProcessRequestErrors(
                JToken.Parse("{\"errors\":[{\"message\":\"Поле не найдено\"},{\"message\":\"Нет доступа\"}]}")));
            // The messages are joined with `\r\n` in array order.
            Assert.Equal("Поле не найдено\r\nНет доступа", ex.Message);
        }

        [Fact]
        public void ProcessObjErrors_PassesSuccessAndRenamesPermissionsInMessages()
        {
            ErrorsProcessor.ProcessObjErrors(JToken.Parse("{\"success\":true,\"message\":null}"));

            var onlyMsg = Assert.Throws<Exception>(() => ErrorsProcessor.ProcessObjErrors(
                JToken.Parse("{\"success\":false,\"message\":\"Нет права «Отметка отправки документов»\",\"systemMessage\":\"\"}")));
            // A permission name inside the message is replaced by the current name.
            Assert.Equal("Нет права «Децентрализованная отправка документов»", onlyMsg.Message);

            var sysHasMsg = Assert.Throws<Exception>(() => ErrorsProcessor.ProcessObjErrors(
                JToken.Parse("{\"success\":false,\"message\":\"Ошибка\",\"systemMessage\":\"ORA-1: Ошибка\"}")));
            // When `systemMessage` already contains the message text, only the message is kept.
            Assert.Equal("Ошибка", sysHasMsg.Message);

            var both = Assert.Throws<Exception>(() => ErrorsProcessor.ProcessObjErrors(
                JToken.Parse("{\"success\":false,\"message\":\"Нет права\",\"systemMessage\":\"Отправка документов по реестрам\"}")));
            // Otherwise `systemMessage` is appended in square brackets, and its permission name is
            // renamed too.
            Assert.Equal("Нет права[Централизованная отправка документов]", both.Message);
        }

        [Fact]
        public void IsDBVerIsGreaterThan15_3_ComparesMinorAsDecimalDigits()
        {
            // Младшая часть сравнивается как дробная: 15.3 = 15.30, поэтому 15.25 и 15.10 — ниже
            Assert.True(BaseProvider.IsDBVerIsGreaterThan15_3("15.3"));
            // "15.4.1" reads as 15.40, which is at least 15.30, so true; "15.3" itself is also
            // true, so equal counts as greater here.
            Assert.True(BaseProvider.IsDBVerIsGreaterThan15_3("15.4.1"));
            Assert.False(BaseProvider.IsDBVerIsGreaterThan15_3("15.25"));
            // "15.10.2" reads as 15.10, which is below 15.30.
            Assert.False(BaseProvider.IsDBVerIsGreaterThan15_3("15.10.2"));
            Assert.True(BaseProvider.IsDBVerIsGreaterThan15_3("24.3.1"));
            Assert.False(BaseProvider.IsDBVerIsGreaterThan15_3("15.2.9"));
            Assert.False(BaseProvider.IsDBVerIsGreaterThan15_3("12.5"));
            // A version with no minor part gives false.
            Assert.False(BaseProvider.IsDBVerIsGreaterThan15_3("15"));
        }

        [Fact]
        public void OfficeIniParser_ReadsConnectionKeys()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, new[]
                {
                    "[Database]", "ServerName=sed-srv", "Owner=DELO", "DBMSType=2", "LoggingType=v8Hex", "LogId=user1", "LogPassword="
                });
                // `DBMSType=2` maps to ORACLE and `LoggingType=v8Hex` maps to Classic; a non-empty
                // `LogId` sets `PredefinedUser`, and an empty `LogPassword` leaves
                // `PredefinedPass` false.
                var ini = OfficeIniParser.Parse(path);
                Assert.Equal("sed-srv", ini.ServerName);
                Assert.Equal("DELO", ini.Owner);
                Assert.Equal(DatabaseKind.ORACLE, ini.DBMSType);
                Assert.Equal(LoginKind.Classic, ini.LoginType);
                Assert.True(ini.PredefinedUser);
                Assert.False(ini.PredefinedPass);
                Assert.Equal(path, ini.OfficeIniPath);

                // Keys are read even without a `[Database]` header, and `LoggingType=Domain` gives
                // Domain login.
                File.WriteAllLines(path, new[] { "ServerName=srv", "LoggingType=Domain" });
                Assert.Equal(LoginKind.Domain, OfficeIniParser.Parse(path).LoginType);
            }
            finally
            {
                File.Delete(path);
            }
            // After the file is deleted, `Parse` throws `FileNotFoundException`.
            Assert.Throws<FileNotFoundException>(() => OfficeIniParser.Parse(path));
        }

        [Fact]
        public void GetProvider_ChoosesEapiOrGrafByApiKind()
        {
            Assert.IsType<EapiProvider>(DeloProviderMgr.GetProvider(DeloApiKind.EAPI, AppTag.SELLEVEX));
            Assert.IsType<GrafProvider>(DeloProviderMgr.GetProvider(DeloApiKind.Graf, AppTag.SELLEVEX));
        }
    }
}
