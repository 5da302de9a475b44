/*
 * Covers automatic registration of an OAIS document. After PrepareProgram and
 * TestSed.ConnectAsync, SystemItems are set for auto-registration with manual registration off. A
 * separate abonent, AP0001, sends a document that GetAndProcessAsync places among those awaiting
 * OAIS registration, and DocumentRegistrator.RegisterOaisAsync then registers it. The test checks
 * the card and file rows on the test SED server, the message's status and stored Sed_Isn, and the
 * registration receipt delivered to AP0001.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;
using SELLEVEX.Tests.Database;
using SELLEVEX.Tests.Delo;
using Xunit;

namespace SELLEVEX.Tests.Controller
{
    /// <summary>
    /// Регистрация входящих в СЭД (DocumentRegistrator) через стенд-ин Graf и заменитель маршрутизатора
    /// </summary>
    [Collection("SharedSettings")]
    public class RegistrationTests
    {
        [Fact]
        public async Task OaisDocument_AutoRegistered_CardInSed_RegistrationReceiptSent()
        {
            await ReceivingTests.PrepareProgram();
            await TestSed.ConnectAsync();
            // настройки ОАИС: вид доставки, картотека и группа документов авторегистрации (без диалога регистрации)
            TestDatabase.SetSystemItems(it =>
            {
                it.DeliveryKindOaisIsn = 40;
                it.DeliveryKindOaisName = "СМДО";
                it.OaisAutoRegistrationCardCode = "0.1.";
                it.OaisAutoRegistrationDocGroupCode = "0.11.";
                it.OaisEnableManualRegistration = false;
            });
            // A second abonent with its own login, so the document comes from AP0001 rather than
            // ORG0002.
            var ap = new TestAbonent("ap1", "ap1-pass", "AP0001", "Административная процедура № 1");
            var msgId = Guid.NewGuid().ToString();
            ap.Send(ap.Document(msgId, "15/2", "заявление.pdf"), new Dictionary<string, byte[]> { ["attach1"] = Encoding.UTF8.GetBytes("%PDF-1.4 заявление") });
            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);
            using (var db = new MelviliaDatabaseContext())
                await ListInToRegisterOais.Instance.RefreshAsync(db);
            Assert.Contains(ListInToRegisterOais.Instance.Data, x => x.MessageGuid == msgId);

            await DocumentRegistrator.Instance.RegisterOaisAsync(null);

            // The card is found by the title that TestAbonent.Document puts in every document and
            // by the group code set above. Its isnDoc keys both the file row and the stored
            // Sed_Isn.
            var card = TestSed.Server.Rows("docRc").Single(x => (string)x["annotat"] == "О проверке получения" && (string)x["dueDocgroup"] == "0.11.");
            Assert.Contains(TestSed.Server.Rows("refFile"), x => (int)x["isnRefDoc"] == (int)card["isnDoc"] && (string)x["description"] == "заявление.pdf");
            using (var db = new MelviliaDatabaseContext())
            {
                var message = db.In_Messages.Single(x => x.MessageGuid == msgId);
                Assert.Equal(IncomingDocumentStatus._50_Registered, message.Status);
                Assert.Equal((int)card["isnDoc"], db.In_Messages_Registered.Single(x => x.Message_Id == message.Id).Sed_Isn);
                Assert.False(db.In_Messages_Jsons.Any(x => x.InMessageId == message.Id)); // регистрация завершена
            }
            // Filtering on ack_type 2 picks the registration receipt out of the packages with this
            // msg_id, and its incNumber must equal the card's freeNum.
            var ack = ap.Incoming().Single(x => (string)x.SelectToken("body.envelop.body.acknowledgement.msg_id") == msgId
                                               && (int)x.SelectToken("body.envelop.body.acknowledgement.ack_type") == 2);
            Assert.Equal((string)card["freeNum"], (string)ack.SelectToken("body.envelop.body.acknowledgement.incNumber.value"));
        }
    }
}
