using GarbeVio;
using SylaVia;
using Xunit;

namespace SELLEVEX.Tests.SylaVia
{
    /// <summary>Формы Windows Forms под Mono (libgdiplus) создаются не параллельно с другими тестами</summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection { }

    [Collection("WinForms")]
    public class QueryMasterFormTests
    {
        [Fact]
        public void QueryMasterForm_OpensWithItsFormResources()
        {
            // как команда "Мастер запросов…" главного окна: InitializeComponent читает ресурсы формы из сборки
            using (var form = new QueryMasterForm(0, "127.0.0.1", "sellevex_test", "sellevex_test".ToSecureString(), "sellevex_test".ToSecureString()))
                Assert.NotNull(form.Icon);
        }
    }
}
