/*
 * Stores received incoming packages with their files and package JSON, then reads them back. The
 * tests cover repeat detection and the "To register" list. Each test prepares the test database
 * and builds messages with fresh GUIDs through NewInMessage, so rows left by other tests cannot
 * match. The download request is logged before the message is inserted, and the message insert
 * links the request to the stored file. Refusal and hiding are then shown to take a delivered
 * message off the registration list, while a failed delivery does not count as a repeat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SELLEVEX.Tests.Database;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using Xunit;

namespace SELLEVEX.Tests.Repositories
{
    /// <summary>
    /// Входящие документы: сохранение принятого пакета, повторы, список "Для регистрации" и отказ в регистрации
    /// </summary>
    [Collection("SharedSettings")]
    public class IncomingRepositoryTests
    {
        /// <summary>
        /// Each call makes a new GUID. PackageId is "pkg-" plus that GUID, the sender defaults to
        /// "org1", and ReceiveDate is the current time.
        /// </summary>
        internal static In_Message NewInMessage(IncomingDocumentStatus status, string sender = "org1")
        {
            var guid = Guid.NewGuid().ToString();
            return new In_Message { MessageGuid = guid, PackageId = "pkg-" + guid, SENDER_ID = sender, ReceiveDate = DateTime.Now, Message_Type = "Документ", Status = status };
        }

        [Fact]
        public async Task ReceivedPackage_StoredWithFileAndJson_FileViewedFromDb()
        {
            TestDatabase.Prepare();
            var dir = Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            SharedVariables.ExecutableFolder = dir;
            SharedSettings.FillFolders();
            // 5000 bytes from a fixed seed of 7 give the same content on every run, and the check
            // after DropOnDiskAsync compares them byte for byte.
            var content = new byte[5000];
            new Random(7).NextBytes(content);
            File.WriteAllBytes(Path.Combine(dir, "att1"), content);

            var message = NewInMessage(IncomingDocumentStatus._20_DeliveredAndConfirmed);
            // загрузка вложения записана запросом, файл ссылается на него через ServiceId
            UserRequestRepository.Insert_In_DownloadFile(message.PackageId, "u", null, "u", null, HttpStatusCode.OK, "att1", "Письмо.pdf", out Guid serviceId);
            // ServiceId is the id the download request returned, which ties the file to that
            // request.
            var file = new In_File { RealName = "Письмо.pdf", AttachName = "Письмо.pdf", Size = content.Length, LocalPath = Path.Combine(dir, "att1"), ServiceId = serviceId };

            // Insert returns the message id. It also gives file.Id a value, and the request lookup
            // below compares MelviliaFileId to that value.
            int id = In_Message_Repository.Insert(message, new List<In_File> { file }, "{\"id\":\"" + message.PackageId + "\"}");

            // The insert must leave the out_of_mem flag false.
            Assert.False(In_Message_Repository.out_of_mem);
            Assert.Equal("{\"id\":\"" + message.PackageId + "\"}", In_Messages_Jsons_Repository.GetByInMessageId(id));
            Assert.Equal(file.Id, UserRequestRepository.GetByPackageIdEx(message.PackageId, null).Single().MelviliaFileId);
            // DropOnDiskAsync writes the stored file under its RealName, and the bytes read back
            // must equal the original content.
            var path = await In_File_Repository.DropOnDiskAsync(file.Id);
            Assert.Equal("Письмо.pdf", Path.GetFileName(path));
            Assert.Equal(content, File.ReadAllBytes(path));
            // длинное имя с датой: точка даты читается как начало расширения
            Assert.EndsWith(new string('я', 60), In_File_Repository.GetSafeFileName("Письмо от 12.05 " + new string('я', 60)));
        }

        [Fact]
        public void RepeatedPackage_KnownByGuidAndSender_FailedOnesNotCounted()
        {
            TestDatabase.Prepare();
            var delivered = NewInMessage(IncomingDocumentStatus._50_Registered, "Org7");
            var failed = NewInMessage(IncomingDocumentStatus._01_Сб_Дост_НеПодтв, "org7");
            In_Message_Repository.Insert(delivered, new List<In_File>(), "{}");
            In_Message_Repository.Insert(failed, new List<In_File>(), "{}");

            // A repeat needs the same GUID and the same sender. Another sender gives "first time",
            // and so does a message in status _01_.
            Assert.Equal(RepeatTypeKind.Поступил_повторно, In_Message_Repository.CheckExistance(delivered.MessageGuid, "org7"));
            Assert.Equal(RepeatTypeKind.Поступил_впервые, In_Message_Repository.CheckExistance(delivered.MessageGuid, "org8"));
            Assert.Equal(RepeatTypeKind.Поступил_впервые, In_Message_Repository.CheckExistance(failed.MessageGuid, "org7"));
        }

        [Fact]
        public async Task ToRegisterList_DeliveredOnes_RefusedAndHiddenLeaveIt()
        {
            TestDatabase.Prepare();
            var delivered = NewInMessage(IncomingDocumentStatus._20_DeliveredAndConfirmed);
            var refused = NewInMessage(IncomingDocumentStatus._20_DeliveredAndConfirmed);
            var hidden = NewInMessage(IncomingDocumentStatus._20_DeliveredAndConfirmed);
            // A hidden message keeps the delivered status but must still be left off the list.
            hidden.Hidden = HiddenLevelKind.Скрытый;
            int deliveredId = In_Message_Repository.Insert(delivered, new List<In_File>(), "{}");
            int refusedId = In_Message_Repository.Insert(refused, new List<In_File>(), "{}");
            int hiddenId = In_Message_Repository.Insert(hidden, new List<In_File>(), "{}");

            // Update_Refusal sets status _40_RefusedRegistration and stores the reason; both are
            // checked after the list query.
            In_Message_Repository.Update_Refusal(refusedId, "Не наш документ");

            using (var db = new MelviliaDatabaseContext())
            {
                // The bound is one minute ahead, so messages whose ReceiveDate was set moments ago
                // fall within it.
                var ids = (await In_Message_Repository.Select_ToRegOais_ListAsync(db, DateTime.Now.AddMinutes(1))).Select(x => x.Id).ToList();
                Assert.Contains(deliveredId, ids);
                Assert.DoesNotContain(refusedId, ids);
                Assert.DoesNotContain(hiddenId, ids);
            }
            var doc = In_Message_Repository.SelectById(refusedId);
            Assert.Equal(IncomingDocumentStatus._40_RefusedRegistration, doc.Status);
            Assert.Equal("Не наш документ", doc.Refusal_Reason);
        }
    }
}
