/*
 * Covers two sets of receipts: our receipts to incoming documents, and addressees' receipts to
 * outgoing ones, with the router requests behind them. Incoming messages come from
 * IncomingRepositoryTests.NewInMessage and outgoing ones from
 * OutgoingRepositoryTests.NewOutMessage, so each row has a fresh GUID. The tests check three
 * things: which of our receipts the list shows by date and failure, how receipts are found by
 * sender, order number and status, and how addressee receipts split on IsFailed. The last test
 * follows a received receipt package. It logs the package request first, then inserts the receipt,
 * then links the request to the receipt id, and then logs the confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SELLEVEX.Tests.Database;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using Xunit;

namespace SELLEVEX.Tests.Repositories
{
    /// <summary>
    /// Квитанции: наши квитанции к входящим, квитанции адресатов к исходящим и запросы по ним (окно запросов квитанции)
    /// </summary>
    [Collection("SharedSettings")]
    public class ReceiptsRepositoryTests
    {
        /// <summary>
        /// Same as NewInMessage, except that ReceiveDate is overridden so the test can make
        /// messages look 30 days old.
        /// </summary>
        private static int InsertIn(IncomingDocumentStatus status, DateTime received)
        {
            var message = IncomingRepositoryTests.NewInMessage(status);
            message.ReceiveDate = received;
            return In_Message_Repository.Insert(message, new List<In_File>(), "{}");
        }

        /// <summary>
        /// Every receipt gets order number 1 and a new GUID. Only the message id and the status
        /// vary.
        /// </summary>
        private static Out_Receipt NewOutReceipt(int messageId, MessageStatus status) => new Out_Receipt
        {
            Message_Id = messageId, Ordernum = 1, ReceiptGuid = Guid.NewGuid().ToString(), DateSent = DateTime.Now, Ack_Result = "Зарегистрирован", Smdo_Status = status
        };

        [Fact]
        public void OurReceipts_OfRecentOrFailedIncoming_Listed_ExistenceBySenderOrderAndStatus()
        {
            TestDatabase.Prepare();
            int recent = InsertIn(IncomingDocumentStatus._50_Registered, DateTime.Now);
            // Both old messages are 30 days old, beyond the bound of yesterday used below. They
            // differ in the incoming status and in the receipt status.
            int oldFailed = InsertIn(IncomingDocumentStatus._02_Сб_Дост_Подтв, DateTime.Now.AddDays(-30));
            int oldRegistered = InsertIn(IncomingDocumentStatus._50_Registered, DateTime.Now.AddDays(-30));
            int r1 = Out_Receipt_Repository.Insert(NewOutReceipt(recent, MessageStatus._420_Registered));
            int r2 = Out_Receipt_Repository.Insert(NewOutReceipt(oldFailed, MessageStatus._400_DeliveredToAddresseeError));
            int r3 = Out_Receipt_Repository.Insert(NewOutReceipt(oldRegistered, MessageStatus._420_Registered));

            using (var db = new MelviliaDatabaseContext())
            {
                // The recent receipt is listed with SentStatus Создана, and the old one with
                // incoming status _02_ and receipt status _400_ is listed despite its age. The old
                // registered one is not listed.
                var listed = Out_Receipt_Repository.Select_List(db, DateTime.Today.AddDays(-1));
                Assert.Contains(listed, x => x.Id == r1 && x.SentStatus == SentStatusKind.Создана);
                Assert.Contains(listed, x => x.Id == r2);
                Assert.DoesNotContain(listed, x => x.Id == r3);
            }
            var message = In_Message_Repository.SelectById(recent);
            // The sender is given as "ORG1" against the stored "org1", so the check ignores case.
            // Changing only the status or only the order number (2) gives false.
            Assert.True(Out_Receipt_Repository.CheckExistance(message.MessageGuid, "ORG1", 1, 0, MessageStatus._420_Registered));
            Assert.False(Out_Receipt_Repository.CheckExistance(message.MessageGuid, "org1", 1, 0, MessageStatus._415_Refused));
            Assert.False(Out_Receipt_Repository.CheckExistance(message.MessageGuid, "org1", 2, 0, MessageStatus._420_Registered));
        }

        [Fact]
        public void AddresseeReceipts_OfOutgoing_SplitByFailure()
        {
            TestDatabase.Prepare();
            int messageId = Out_Message_Repository.Insert(OutgoingRepositoryTests.NewOutMessage(OutMessageStatus.ДокумУспешнОтправл, false));
            var good = new In_Receipt { MESSAGE_ID = messageId, RECEIPT_GUID = Guid.NewGuid().ToString(), DateSent = DateTime.Now, STATUS = MessageStatus._405_DeliveredToAddressee };
            var failed = new In_Receipt { MESSAGE_ID = messageId, RECEIPT_GUID = Guid.NewGuid().ToString(), DateSent = DateTime.Now, STATUS = MessageStatus._1_Unknown, IsFailed = true };
            // The two strings passed after the receipt are the receipt's package id and the parent
            // package id. The parent id shows up later as ParentId.
            int goodId = In_Receipt_Repository.Insert(good, "rcp-1", "pkg-out");
            int failedId = In_Receipt_Repository.Insert(failed, "rcp-2", "pkg-out");

            using (var db = new MelviliaDatabaseContext())
            {
                // With false only the receipt not marked IsFailed comes back; with true only the
                // failed one does.
                var ok = In_Receipt_Repository.SelectByMessagesIds(db, new[] { messageId }, false);
                Assert.Equal(goodId, ok.Single().Id);
                Assert.Equal("pkg-out", ok.Single().ParentId);
                Assert.Equal(failedId, In_Receipt_Repository.SelectByMessagesIds(db, new[] { messageId }, true).Single().Id);
            }
        }

        [Fact]
        public async Task ReceivedReceiptPackage_ItsRequests_ShownForTheReceipt()
        {
            TestDatabase.Prepare();
            string packageId = "rcp-" + Guid.NewGuid();
            int messageId = Out_Message_Repository.Insert(OutgoingRepositoryTests.NewOutMessage(OutMessageStatus.ДокумУспешнОтправл, false));
            // получение пакета квитанции, сама квитанция, подтверждение получения
            UserRequestRepository.Insert_In_Package(packageId, "u", null, "u", "{\"id\":\"" + packageId + "\"}", HttpStatusCode.OK, "conf-1", "pkg-out", "org1");
            int receiptId = In_Receipt_Repository.Insert(new In_Receipt { MESSAGE_ID = messageId, RECEIPT_GUID = Guid.NewGuid().ToString(), DateSent = DateTime.Now, STATUS = MessageStatus._405_DeliveredToAddressee }, packageId, "pkg-out");
            // This links the earlier request to the new receipt through its package id. Without
            // this step the lookup by receipt id would miss the 400 request.
            UserRequestRepository.UpdateMelviliaDocIdByPackageId(packageId, receiptId);
            // The confirmation is logged with 404 NotFound, so it must show up as a negative
            // response.
            UserRequestRepository.Insert_In_ConfirmPackage(packageId, "u", null, "u", null, HttpStatusCode.NotFound, "conf-1", "pkg-out", receiptId, "org1", null);

            var requests = UserRequestRepository.GetByRecieptIdExOut(receiptId, packageId, null);
            // Both requests are expected, the package list request first and the confirmation
            // second.
            Assert.Equal(new[] { RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу, RequestKind._430_подтверждение_получения_одного_пакета },
                         requests.Select(x => x.RequestTYPE).ToArray());
            Assert.Equal(RequestStatus.Отрицательный_ответ, requests[1].IsError);
            // The package id is upper-cased, so the lookup of the stored response JSON must ignore
            // case.
            Assert.Equal("{\"id\":\"" + packageId + "\"}", await UserRequestRepository.Get_FolderIn_PackageResponseAsync(packageId.ToUpper()));
        }
    }
}
