using EdModels;
using Xunit;

namespace SELLEVEX.Tests.Base
{
    public class VersionTests
    {
        private static AppVersionInfo V(int major, int minor) => new AppVersionInfo(major, minor);

        // Проверка обновления: новая версия с сервера против версии сборки
        [Fact]
        public void Update_is_offered_only_for_a_newer_version()
        {
            Assert.True(V(10, 0).IsNewerThan(V(9, 5)));
            Assert.False(V(9, 5).IsNewerThan(V(10, 0)));
            Assert.True(V(26, 6).IsNewerThan(V(26, 5)));
            Assert.False(V(26, 5).IsNewerThan(V(26, 5)));
            // младшие номера сравниваются как дробная часть: 1.5 = 1.50 > 1.10
            Assert.True(V(1, 5).IsNewerThan(V(1, 10)));
            Assert.Equal("4.0", typeof(object).Assembly.GetVersion().ToString());
        }
    }
}
