using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelleVex.Delo;
using SelleVex.Parameters;
using Xunit;

namespace SELLEVEX.Tests.Delo
{
    /// <summary>
    /// Запросы ИПО к СЭД (API графов, стенд-ин Graf): вход и настройки СЭД, список РК к отправке
    /// </summary>
    [Collection("SharedSettings")]
    public class SedQueriesTests
    {
        private static async Task ConnectAsync()
        {
            SettingsStorage.SetWorkDir(Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N")));
            SharedSettings.ApplyNew();
            await TestSed.ConnectAsync();
        }

        [Fact]
        public async Task Connect_FindsDocParentAttributeAndDeliveryKind()
        {
            await ConnectAsync();

            Assert.Equal("smdoDocparent", ArNames.SMDO_DOCPARENT);
            Assert.True(SharedVariables.HasSmdoDocPar);
            Assert.Equal(40, SharedSettings.Current.DeliveryKindIsn);
        }

        [Fact]
        public async Task RcsToSend_ByDeliveryKind_WithAddresseesSignersAndSmdoCodes()
        {
            await ConnectAsync();

            var rcs = await SqlQueriesCustom.GetRCsSendAsync(SharedSettings.Current.DeliveryKindIsn);

            var rc = Assert.Single(rcs);
            Assert.Equal(500, rc.Isn);
            Assert.Equal("1", rc.RegNum);
            Assert.Equal(new DateTime(2024, 5, 2), rc.DocDate);
            Assert.Equal(3, rc.DocKind);
            Assert.Equal(1, rc.FilesCnt);
            Assert.Equal("0.1.", rc.CardRegDue);
            var addr = Assert.Single(rc.AddrList);
            Assert.Equal(502, addr.IsnRefSend);
            Assert.Equal("Министерство связи", addr.Organiz.Name);

            Assert.Equal(new[] { "Иванов И.И." }, await SqlQueriesCustom.GetSignersOutAsync(rc.Isn));
            var codes = await SqlQueriesCustom.GetOrganizationsSmdoCodesAsync(new[] { addr.Organiz.Isn });
            Assert.Equal("SMDO-0001", Assert.Single(codes).SmdoCode);

            // другой вид доставки - к отправке ничего
            Assert.Empty(await SqlQueriesCustom.GetRCsSendAsync(42));
        }
    }
}
