// Автоочистка БД ИПО (задача AutoCleanerTask): пакеты старше срока хранения удаляются со своими файлами и запросами,
// документ, ждущий регистрации, и новые пакеты остаются, чистка записывается в историю
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SELLEVEX.Tests.Database;
using SELLEVEX.Tests.Delo;
using Xunit;

namespace SELLEVEX.Tests.Sellevex
{
    /// <summary>
    /// The "SharedSettings" collection makes xUnit run these tests one after another with the other
    /// classes in that collection, because the test sets global values such as the storage period
    /// and uses the shared database.
    /// </summary>
    [Collection("SharedSettings")]
    public class CleanerTests
    {
        /// <summary>
        /// Inserts a sent outgoing message with one file carrying one signature and one
        /// request/answer pair, all dated `created`, and returns the message id; the test then
        /// checks that the message, its files and its requests disappear together.
        /// </summary>
        private static int NewOutMessage(DateTime created)
        {
            var message = Repositories.OutgoingRepositoryTests.NewOutMessage(OutMessageStatus.ДокумУспешнОтправл, false);
            message.CREATE_DATE = created;
            Out_Message_Repository.Insert(message);
            var file = new Out_File { Message_Id = message.Id, Name = "a.txt", AttachName = "attach1" };
            // The signature points back at its file and is added to `file.Edses` before the
            // insert, so it is stored together with the file.
            file.Edses.Add(new Out_Eds { Isn = 1, Hash = "h", OutFile = file });
            Out_File_Repository.Insert(file);
            // The request gets the same creation date as its message, so both fall on the same
            // side of the storage period.
            UserRequestRepository.Insert(new UserRequest(message, "200", new UserRequestData(RequestDataTypeKind.Запрос, false, "{}", "u"),
                new UserRequestData(RequestDataTypeKind.Ответ, false, "{}", "u"), true, "") { CREATE_DATE = created });
            return message.Id;
        }

        /// <summary>
        /// Writes a real file under `dir` so the incoming package has a local file on disk, inserts
        /// the message with that file, then moves its creation date to `created` and returns the
        /// id.
        /// </summary>
        private static int NewInMessage(DateTime created, IncomingDocumentStatus status, string dir)
        {
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, "файл");
            var message = Repositories.IncomingRepositoryTests.NewInMessage(status, "ORG-0002");
            int id = In_Message_Repository.Insert(message, new List<In_File> { new In_File { RealName = "a.txt", AttachName = "attach1", Size = 8, LocalPath = path } }, "{}");
            using (var db = new MelviliaDatabaseContext())
            {
                // The date is changed on the stored row after the insert and saved, so the row's
                // age is exactly `created`.
                db.In_Messages.Single(x => x.Id == id).CREATE_DATE = created;
                db.SaveChanges();
            }
            return id;
        }

        [Fact]
        public async Task Packages_older_than_the_storage_period_are_deleted_with_their_data()
        {
            TestDatabase.Prepare();
            await TestSed.ConnectAsync();
            string dir = Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The storage period is one month, so `old` (three years back) is far outside it and
            // packages created at `DateTime.Now` are inside it.
            SharedSettings.Current.AutoDelete_LastMonfs = 1;
            DateTime old = DateTime.Today.AddYears(-3);

            // Four cases: old sent outgoing (deleted), new outgoing (kept), old registered
            // incoming (deleted), and old incoming still at `_20_DeliveredAndConfirmed`, which is
            // waiting for registration (kept).
            int oldOut = NewOutMessage(old);
            int newOut = NewOutMessage(DateTime.Now);
            int oldRegistered = NewInMessage(old, IncomingDocumentStatus._50_Registered, dir);
            int oldToRegister = NewInMessage(old, IncomingDocumentStatus._20_DeliveredAndConfirmed, dir);

            var cleaner = new Cleaner(ClearMode.Auto);
            // The list found here is what the clearing pass deletes, and its count is checked
            // against the history row below.
            List<PackageToDeleteVM> found = await cleaner.FindPacketsForTaskAsync();
            await cleaner.ClearDataByTaskAsync(found, CancellationToken.None);

            using (var db = new MelviliaDatabaseContext())
            {
                Assert.False(db.Out_Messages.Any(x => x.Id == oldOut));
                Assert.False(db.Out_Files.Any(x => x.Message_Id == oldOut));
                Assert.False(db.UserRequests.Any(x => x.MelviliaDocumentId == oldOut && x.RequestTYPE == RequestKind._010_создание_заявки_на_отправку_документа));
                Assert.False(db.In_Messages.Any(x => x.Id == oldRegistered));
                Assert.False(db.In_Files.Any(x => x.InMessage.Id == oldRegistered));
                Assert.True(db.Out_Messages.Any(x => x.Id == newOut));
                Assert.True(db.In_Messages.Any(x => x.Id == oldToRegister));
                // The newest `DataCleanings` row is this run's record; both counts equal to
                // `found.Count` with no error means every found package was deleted.
                var cleaning = db.DataCleanings.OrderByDescending(x => x.Id).First();
                Assert.Equal(found.Count, cleaning.NumberOfPackages);
                Assert.Equal(found.Count, cleaning.NumberOfDelPackages);
                Assert.False(cleaning.IsError);
            }
        }
    }
}
