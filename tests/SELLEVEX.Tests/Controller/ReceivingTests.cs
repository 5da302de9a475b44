/*
 * End-to-end tests of receiving. Each test prepares the program against the test router and has
 * abonent ORG0002 (TestAbonent.Org2) send it a package. It then runs
 * PackageProcessor.GetAndProcessAsync and checks the rows in MelviliaDatabaseContext, the folder
 * lists and the packages delivered back to ORG0002. Every message id is a new GUID, so Single
 * queries find only the current test's rows in the shared database. The tests change static state
 * (SharedSettings.Current, SharedVariables), so the class sits in the xUnit collection
 * "SharedSettings", which keeps it from running in parallel with other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelleVex.Controller;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SELLEVEX.Tests.Router;
using Xunit;

namespace SELLEVEX.Tests.Controller
{
    /// <summary>
    /// Получение входящих пакетов (PackageProcessor): документы и квитанции от абонента ORG0002 через заменитель маршрутизатора, БД ИПО на MariaDB
    /// </summary>
    [Collection("SharedSettings")]
    public class ReceivingTests
    {
        /// <summary>
        /// Программа - организация с кодом СМДО ORG0001 (вход org1 в SYSTEM_ITEMS), рабочая папка - временная,
        /// справочник организаций загружен с маршрутизатора; идентификатор абонента программа находит в нём сама
        /// </summary>
        internal static async Task PrepareProgram()
        {
            // Router settings come first. A new GUID-named temporary folder is then set as the
            // executable folder before FillFolders and SetWorkDir, so each run gets working
            // folders of its own.
            TestRouter.PrepareSettings();
            SharedVariables.ExecutableFolder = Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N"));
            SharedSettings.FillFolders();
            SettingsStorage.SetWorkDir(SharedVariables.ExecutableFolder);
            // Loading the organisation dictionary must succeed, because TestAbonent.Send and
            // SentDocument look up abonent ids in it.
            Assert.True(await DictionaryLogic.Download_OrgsAsync(new CancellationTokenSource()));
            SharedSettings.Current.CurrentOrganizationId = "ORG0001";
            // Reset on every call, because FailedDocument_ReceivedAgain sets it to another abonent
            // for one run.
            SharedSettings.Current.CurrentIdAbonent = string.Empty;
            SharedSettings.Current.CurrentOrganizationName = "Тестовая организация № 1";
            SharedSettings.Current.CheckDocInSigns = false;
        }

        /// <summary>
        /// Reads the msg_id that a receipt acknowledges. For a package without that path
        /// SelectToken gives null, so the comparison with a message id fails and such packages are
        /// passed over.
        /// </summary>
        private static string AckMsgId(Newtonsoft.Json.Linq.JToken package) => (string)package.SelectToken("body.envelop.body.acknowledgement.msg_id");

        [Fact]
        public async Task Document_StoredWithFile_DeliveryReceiptSent_PackageConfirmed()
        {
            await PrepareProgram();
            var org2 = TestAbonent.Org2;
            var msgId = Guid.NewGuid().ToString();
            var content = Encoding.UTF8.GetBytes("%PDF-1.4 письмо о проверке");
            // The attachment key attach1 matches the referenceid that Document gives its first
            // file.
            var packageId = org2.Send(org2.Document(msgId, "01-02/7", "письмо.pdf"), new Dictionary<string, byte[]> { ["attach1"] = content });

            var progress = new List<DownloadProgressItem>();
            EventHandler<DownloadProgressItem> onProgress = (s, e) => progress.Add(e);
            // The counter and progress list start empty, and the handler is removed right after
            // the run so later runs do not add to this list.
            SharedVariables.NewDocumentCount = 0;
            SharedVariables.OnDownloadProgressChaged += onProgress;
            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);
            SharedVariables.OnDownloadProgressChaged -= onProgress;
            // строка состояния главного окна: прогресс получения показан и снят, новый документ учтён
            Assert.Contains(progress, x => x.Pos < x.Max);
            // The last report has Pos equal to Max, which shows the progress as finished.
            Assert.Equal(progress.Last().Max, progress.Last().Pos);
            Assert.Equal(1, SharedVariables.NewDocumentCount); // получен, но не показан в папке "Для регистрации"

            In_File file;
            using (var db = new MelviliaDatabaseContext())
            {
                var message = db.In_Messages.Include("Files").Single(x => x.MessageGuid == msgId);
                Assert.Equal(packageId, message.PackageId);
                Assert.Equal(IncomingDocumentStatus._20_DeliveredAndConfirmed, message.Status);
                Assert.Equal("01-02/7", message.Reg_Number);
                file = message.Files.Single();
                Assert.Equal("письмо.pdf", file.RealName);
                // The delivery receipt is stored as an outgoing receipt of this message with
                // status 405 and marked as sent successfully.
                var receipt = db.Out_Receipts.Single(x => x.Message_Id == message.Id);
                Assert.Equal(MessageStatus._405_DeliveredToAddressee, receipt.Smdo_Status);
                Assert.Equal(SentStatusKind.Успешно, receipt.SentStatus);
            }
            // DropOnDiskAsync returns a path to the stored file, and its bytes must equal what was
            // uploaded.
            Assert.Equal(content, File.ReadAllBytes(await In_File_Repository.DropOnDiskAsync(file.Id)));

            // ORG0002 got exactly one receipt for this document: ack_type 1, the delivery receipt,
            // sent as an answer (parentId) to the received package.
            var ack = org2.Incoming().Single(x => AckMsgId(x) == msgId);
            Assert.Equal(1, (int)ack.SelectToken("body.envelop.body.acknowledgement.ack_type"));
            Assert.Equal(packageId, (string)ack["parentId"]);

            // подтверждённый пакет больше не выдаётся как новый
            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);
            // After confirmation the second run gets nothing new, so the message row is still
            // single.
            using (var db = new MelviliaDatabaseContext())
                Assert.Equal(1, db.In_Messages.Count(x => x.MessageGuid == msgId));
        }

        [Fact]
        public async Task AddDocumentsOnly_StoredInTheirFolder_DeliveryReceiptWithoutRegDate()
        {
            await PrepareProgram();
            var org2 = TestAbonent.Org2;
            var msgId = Guid.NewGuid().ToString();
            org2.Send(org2.AddDocuments(msgId, "дополнение.pdf"), new Dictionary<string, byte[]> { ["attach1"] = Encoding.UTF8.GetBytes("%PDF-1.4") });

            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);

            using (var db = new MelviliaDatabaseContext())
            {
                var message = db.In_Messages.Include("Files").Single(x => x.MessageGuid == msgId);
                Assert.Equal(IncomingDocumentStatus._20_DeliveredAndConfirmed, message.Status);
                // The file of an addDocuments envelope is stored with Folder_Num 1.
                Assert.Equal(1, message.Files.Single().Folder_Num);
            }
            var ack = org2.Incoming().Single(x => AckMsgId(x) == msgId);
            // The receipt exists, since Single found it, but its regNumber.regdate path is
            // missing, so SelectToken gives null.
            Assert.Null((string)ack.SelectToken("body.envelop.body.acknowledgement.regNumber.regdate"));
        }

        [Fact]
        public async Task Document_WithMissingAttachment_EndsInErrorFolder_WithoutReceipt()
        {
            await PrepareProgram();
            var org2 = TestAbonent.Org2;
            var msgId = Guid.NewGuid().ToString();
            // The envelope lists two files but only attach1 is uploaded, so attach2, the second
            // file, is missing from the package.
            var packageId = org2.Send(org2.Document(msgId, "01-02/8", "письмо.pdf", "приложение.pdf"),
                new Dictionary<string, byte[]> { ["attach1"] = Encoding.UTF8.GetBytes("%PDF-1.4") });

            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);

            using (var db = new MelviliaDatabaseContext())
            {
                var message = db.In_Messages.Single(x => x.PackageId == packageId);
                // Status _02, a refusal reason naming the missing file, and entries in both the
                // error list and the not-registered list together describe a failed document. No
                // delivery receipt goes to ORG0002.
                Assert.Equal(IncomingDocumentStatus._02_Сб_Дост_Подтв, message.Status);
                Assert.Contains("приложение.pdf", message.Refusal_Reason);
                // The lists are static instances, refreshed from the open context before their
                // Data is checked.
                await ListInErrorDocuments.Instance.RefreshAsync(db);
                await ListInNotRegistered.Instance.RefreshAsync(db);
            }
            Assert.Contains(ListInErrorDocuments.Instance.Data, x => x.PackageId == packageId);
            Assert.Contains(ListInNotRegistered.Instance.Data, x => x.PackageId == packageId); // отсюда его читает папка 8
            Assert.DoesNotContain(org2.Incoming(), x => AckMsgId(x) == msgId);
        }

        [Fact]
        public async Task FailedDocument_ReceivedAgain_GoesToRegistration_WithDeliveryReceipt()
        {
            await PrepareProgram();
            var org2 = TestAbonent.Org2;
            var msgId = Guid.NewGuid().ToString();
            var packageId = org2.Send(org2.Document(msgId, "01-02/9", "письмо.pdf"), new Dictionary<string, byte[]> { ["attach1"] = Encoding.UTF8.GetBytes("%PDF-1.4") });
            SharedSettings.Current.CurrentIdAbonent = "ORG-OTHER"; // пакет не адресован программе: сбойный документ, пакет подтверждён
            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);
            // Back to the program's own id, so the reprocessing run accepts the package.
            SharedSettings.Current.CurrentIdAbonent = string.Empty;

            // повторное получение (папка 7, окно администрирования пакетов): исходный пакет из БД ИПО
            PackageProcessor.AddForReprocessing(await UserRequestRepository.Get_FolderIn_PackageResponseAsync(packageId));
            // The stored JSON of the original package was queued with AddForReprocessing, and this
            // run processes it.
            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);

            using (var db = new MelviliaDatabaseContext())
                await ListInNotRegistered.Instance.RefreshAsync(db);
            Assert.Contains(ListInNotRegistered.Instance.Data, x => x.MessageGuid == msgId && x.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed); // папка 5
            // Exactly one receipt for this msg_id exists after both runs.
            Assert.Single(org2.Incoming(), x => AckMsgId(x) == msgId);
        }

        /// <summary>
        /// Builds an outgoing document already marked as sent, with one addressee at status 215
        /// whose IdAbonent comes from the loaded dictionary. The receipt tests answer this
        /// document, so PrepareProgram must run first.
        /// </summary>
        private static Out_Message SentDocument(string addresseeCode)
        {
            var message = Repositories.OutgoingRepositoryTests.NewOutMessage(OutMessageStatus.ДокумУспешнОтправл, false);
            Out_Message_Repository.Insert(message);
            Out_Addressee_Repository.Insert(new Out_Addressee
            {
                Message_Id = message.Id, Isn_Ref_Send = 700, Smdo_Code = addresseeCode, IdAbonent = DictionaryLogic.FindIdAbonentByOrg(addresseeCode), Name = "Тестовая организация № 2",
                Smdo_Status = MessageStatus._215_SentToAddressee
            });
            return message;
        }

        [Fact]
        public async Task RegistrationReceipt_SetsAddresseeRegisteredWithItsNumber()
        {
            await PrepareProgram();
            var org2 = TestAbonent.Org2;
            var message = SentDocument(org2.SmdoCode);
            // The receipt names the document's msg_id and number, and it is sent with the
            // document's PackageId as parentId, as an answer to that package.
            org2.Send(org2.RegistrationReceipt(message.Message_Guid, message.Regnum, "вх-15"), new Dictionary<string, byte[]>(), message.PackageId);

            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);

            var addressee = Out_Addressee_Repository.Select(message.Id, null).Single();
            // The addressee moves to status 420 and takes the incoming number вх-15 from the
            // receipt's incNumber. The stored incoming receipt is not failed.
            Assert.Equal(MessageStatus._420_Registered, addressee.Smdo_Status);
            Assert.Equal("вх-15", addressee.Reg_Number);
            using (var db = new MelviliaDatabaseContext())
                Assert.False(db.In_Receipts.Single(x => x.ADDRESSEE_ID == addressee.Id).IsFailed);
        }

        [Fact]
        public async Task Receipt_ForUnknownDocument_KeptAsFailed_RepeatLeavesItFailed()
        {
            await PrepareProgram();
            var org2 = TestAbonent.Org2;
            // A receipt for a random msg_id that matches no outgoing document.
            var packageId = org2.Send(org2.RegistrationReceipt(Guid.NewGuid().ToString(), "99/1", "вх-1"), new Dictionary<string, byte[]>());

            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);

            using (var db = new MelviliaDatabaseContext())
            {
                var receipt = db.In_Receipts.Single(x => x.PackageId == packageId);
                // Such a receipt is still stored, marked failed with a reason, and listed among
                // the error receipts.
                Assert.True(receipt.IsFailed);
                Assert.Contains("Не найден исходящий документ", receipt.REASON);
                await ListInErrorReceipts.Instance.RefreshAsync(db);
            }
            Assert.Contains(ListInErrorReceipts.Instance.Data, x => x.PackageId == packageId);

            var json = await UserRequestRepository.Get_FolderIn_PackageResponseAsync(packageId);
            // The document is still unknown, and RepeatErrorReceiptAsync returns false.
            Assert.False(await PackageProcessor.RepeatErrorReceiptAsync(packageId, json));
            // повторное получение из окна администрирования пакетов разбирает квитанцию как квитанцию
            PackageProcessor.AddForReprocessing(json);
            await PackageProcessor.GetAndProcessAsync(CancellationToken.None);
            using (var db = new MelviliaDatabaseContext())
            {
                // After reprocessing the receipt is still failed, and no incoming message with
                // this package id was created.
                Assert.True(db.In_Receipts.Single(x => x.PackageId == packageId).IsFailed);
                Assert.False(db.In_Messages.Any(x => x.PackageId == packageId));
            }
        }

        [Fact]
        public async Task TokenRefusedBeforeItsExpiry_IsRenewed_AndReceivingGoesOn()
        {
            await PrepareProgram(); // токен получен при загрузке справочника и хранится
            // accounts.json in the router's data folder holds the router's logins. The original
            // text is kept so that finally can restore it.
            var accounts = Path.Combine(TestRouter.DataFolder, "accounts.json");
            var original = File.ReadAllText(accounts);
            try
            {
                // код доступа сменён на маршрутизаторе и в настройках: прежний токен ещё не истёк, но отвергается (401)
                File.WriteAllText(accounts, original.Replace("\"org1-pass\"", "\"org1-new\""));
                // The program's stored code is changed to match, so only the old token is refused,
                // not the credentials.
                Database.TestDatabase.SetSystemItems(it => it.AisMvPassword = "org1-new");
                var org2 = TestAbonent.Org2;
                var msgId = Guid.NewGuid().ToString();
                org2.Send(org2.Document(msgId, "01-02/10", "письмо.pdf"), new Dictionary<string, byte[]> { ["attach1"] = Encoding.UTF8.GetBytes("%PDF-1.4") });

                await PackageProcessor.GetAndProcessAsync(CancellationToken.None);

                // Receiving still ends with the document confirmed, which needs a renewed token.
                using (var db = new MelviliaDatabaseContext())
                    Assert.Equal(IncomingDocumentStatus._20_DeliveredAndConfirmed, db.In_Messages.Single(x => x.MessageGuid == msgId).Status);
            }
            finally
            {
                // The finally block restores both passwords and runs one GetPackagesAsync, so a
                // token for the old code is stored again for later tests.
                File.WriteAllText(accounts, original);
                Database.TestDatabase.SetSystemItems(it => it.AisMvPassword = "org1-pass");
                await SelleVex.jalneLio.PackageReceiver.GetPackagesAsync(new SelleVex.jalneLio.GetPackagesParameters(1, 1, true, null), CancellationToken.None); // токен для прежнего кода
            }
        }
    }
}
