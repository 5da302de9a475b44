/*
 * Builds registration receipts as OutPackage objects with an Envelop30 envelope, serializes them
 * to router JSON, and checks the wire fields. It then reads the same body back as an incoming
 * acknowledgement through Received and Delivered. The success case has error code 0 and an
 * incoming number; the refusal case has code 3 and no incoming number. Delivered is also used by
 * OutgoingPackageTests to turn a sent package into what its addressee receives.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.Parameters;
using Xunit;

namespace SELLEVEX.Tests.FormatSmdo
{
    /// <summary>
    /// Квитанции адресата (о регистрации и об отказе в регистрации) моделью 014: в JSON маршрутизатора
    /// и обратно - так, как их получает отправитель документа
    /// </summary>
    [Collection("SharedSettings")]
    public class ReceiptTests
    {
        /// <summary>
        /// Resets the work dir and settings on each call. CurrentOrganizationId is set before
        /// serializing because it is expected as the header sender id. The OutPackage's second
        /// argument, "doc-package-1", comes out as parentId.
        /// </summary>
        private static JObject Receipt(short errorCode, string ackText, string incNumber, DateTime? incDate)
        {
            SettingsStorage.SetWorkDir(Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N")));
            SharedSettings.ApplyNew();
            SharedSettings.Current.CurrentOrganizationId = "ORG-SELF";
            var package = new OutPackage(DateTime.Now, "doc-package-1")
            {
                HeaderId = "SMDO~1.0.0",
                PackageContent = new PackageContent
                {
                    Envelop = new Envelop30(DateTime.Now, "receipt-1", "Квитанция", "Наша организация", "ORG-0002", "Министерство",
                        "doc-msg-1", ReceiptType.ABOUT_REGISTER, errorCode, "7", new DateTime(2024, 5, 2), ackText, incNumber, incDate),
                },
            };
            package.Adressates.Add(new OutDocumentAdressate("ORG2", "Министерство"));
            // Returns parsed JSON so the tests assert on wire names rather than properties.
            return JObject.Parse(JsonConvert.SerializeObject(package));
        }

        /// <summary>Как маршрутизатор отдаёт пакет получателю: страница входящих с одним пакетом, тело - как его отправили</summary>
        internal static IncomePackage Delivered(JObject package)
        {
            // Wraps one package in a page with hasNext false and numberOfElements 1, so reading
            // follows the same path as a real router page. Packages[0] is that package.
            var page = new JObject { ["number"] = 0, ["size"] = 20, ["numberOfElements"] = 1, ["hasNext"] = false, ["content"] = new JArray(package) };
            return JsonConvert.DeserializeObject<IncomePackagesContainer>(page.ToString()).Packages[0];
        }

        /// <summary>Квитанция у отправителя документа</summary>
        private static IncomePackage Received(JObject sent) => Delivered(new JObject
        {
            ["id"] = "receipt-package", ["headerId"] = sent["headerId"], ["Ack"] = true, ["parentId"] = sent["parentId"],
            ["confirmId"] = "confirm-1", ["dateSent"] = sent["dateSent"], ["body"] = sent["body"],
        });

        [Fact]
        public void RegistrationReceipt_AboutRegistrationWithOurIncomingNumber()
        {
            // Error code 0 with the receiver's own incoming number and date describes a completed
            // registration.
            var sent = Receipt(0, "Документ зарегистрирован", "15-вх", new DateTime(2024, 5, 3));

            // The router address is the abonent id ORG2, while the envelope receiver is the SMDO
            // code ORG-0002.
            Assert.Equal("ORG2", (string)sent["to"][0]["idAbonent"]);
            Assert.Equal("doc-package-1", (string)sent["parentId"]);
            var envelop = sent["body"]["envelop"];
            Assert.Equal("SDIP-2.1.1", (string)envelop["type"]);
            Assert.Equal("receipt-1", (string)envelop["msg_id"]);
            // A receipt has msg_type Acknowledgement and msg_acknow 0, which reads back as
            // НетНеобходимости.
            Assert.Equal((int)MessageType.Acknowledgement, (int)envelop["header"]["msg_type"]);
            Assert.Equal(0, (int)envelop["header"]["msg_acknow"]);
            Assert.Equal("ORG-SELF", (string)envelop["header"]["sender"]["id"]);
            Assert.Equal("ORG-0002", (string)envelop["header"]["receiver"][0]["id"]);
            var ack = envelop["body"]["acknowledgement"];
            // ReceiptType.ABOUT_REGISTER is written as ack_type 2 and read back as
            // AckType.AboutRegistration.
            Assert.Equal(2, (int)ack["ack_type"]);
            // regNumber is the sender's registration, incNumber is the receiver's. Both dates are
            // written date-only.
            Assert.Equal("2024-05-02", (string)ack["regNumber"]["regdate"]);
            Assert.Equal("2024-05-03", (string)ack["incNumber"]["regdate"]);

            var received = Received(sent);
            // IsAck comes from "Ack": true set in Received. ParentId links the receipt to the
            // original package.
            Assert.True(received.IsAck);
            Assert.Equal("doc-package-1", received.ParentId);
            Assert.Equal(MsgAckNowKind.НетНеобходимости, received.Body.Envelop.Header.Msg_AckNow);
            var inAck = received.Body.Envelop.Body.Acknowledgement;
            Assert.Equal(AckType.AboutRegistration, inAck.Ack_type);
            // The ack's Msg_id is the original document message id passed to Envelop30, not the
            // receipt's own msg_id "receipt-1".
            Assert.Equal("doc-msg-1", inAck.Msg_id);
            Assert.Equal("7", inAck.RegNumber.Value);
            Assert.Equal(new DateTime(2024, 5, 2), inAck.RegNumber.RegDateTs);
            Assert.Equal("15-вх", inAck.IncNumber.Value);
            Assert.Equal(new DateTime(2024, 5, 3), inAck.IncNumber.RegDate);
            Assert.Equal(0, inAck.AckResult[0].ErrorCode);
            Assert.Equal("Документ зарегистрирован", inAck.AckResult[0].Value);
        }

        [Fact]
        public void RefusalReceipt_CarriesReasonCodeAndNoIncomingNumber()
        {
            // A refusal passes code 3 with a reason, and null for both the incoming number and its
            // date.
            var sent = Receipt(3, "Отказ: документ направлен не по адресу", null, null);

            var ack = sent["body"]["envelop"]["body"]["acknowledgement"];
            // incNumber is written as an explicit null rather than omitted, and it reads back as a
            // null object.
            Assert.Equal(JTokenType.Null, ack["incNumber"].Type);
            Assert.Equal(3, (int)ack["ackResult"][0]["errorcode"]);

            var inAck = Received(sent).Body.Envelop.Body.Acknowledgement;
            // A refusal keeps ack_type AboutRegistration. It is told apart only by errorcode 3 and
            // the reason text.
            Assert.Equal(AckType.AboutRegistration, inAck.Ack_type);
            Assert.Null(inAck.IncNumber);
            Assert.Equal(3, inAck.AckResult[0].ErrorCode);
            Assert.Equal("Отказ: документ направлен не по адресу", inAck.AckResult[0].Value);
        }
    }
}
