/*
 * Checks settings kept in the SYSTEM_ITEMS rows of the test database and in the shared program
 * settings, as well as the block-wise storage of incoming files. TestDatabase.Prepare points
 * OpsInDb at the test schema. SetSystemItems then edits every row directly, and the tests read the
 * values back through OpsInDb to observe clamping, decryption and derived values. Tests in the
 * "SharedSettings" collection run one after another, so the static settings they change are not
 * shared concurrently.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using Xunit;

namespace SELLEVEX.Tests.Database
{
    [Collection("SharedSettings")]
    public class StoredSettingsTests
    {
        [Fact]
        public void RouterUrlAndLogin_StoredInSystemItems_ReadThroughOpsInDb()
        {
            TestDatabase.Prepare();
            using (var db = new MelviliaDatabaseContext())
            {
                // All rows are removed so that the following read starts from an empty table.
                db.System_Items.RemoveRange(db.System_Items);
                db.SaveChanges();
            }
            Assert.Equal("", OpsInDb.Main.GetSS().ApkUrl); // строка SYSTEM_ITEMS создаётся при первом чтении

            TestDatabase.SetSystemItems(it => { it.AisMvUrl = "http://127.0.0.1:8085/"; it.AisMvLogin = "abonent01"; it.AisMvPassword = "secret"; });

            // Login and password are joined with a colon and Base64-encoded, the form of an HTTP
            // Basic credential.
            var pair = Convert.ToBase64String(Encoding.UTF8.GetBytes("abonent01:secret"));
            var ss = OpsInDb.Main.GetSS();
            Assert.Equal("http://127.0.0.1:8085/", ss.ApkUrl);
            Assert.Equal(pair, ss.ApkLoginPassPair);
            Assert.Equal("http://127.0.0.1:8085/", OpsInDb.Main.ApkUrl);
            Assert.Equal(pair, OpsInDb.Main.ApkLoginPassPair);
        }

        [Fact]
        public void StoredIntervals_KeptInBounds_AdminPasswordDecrypted()
        {
            TestDatabase.Prepare();
            // Reading once creates the row if it is missing, which gives SetSystemItems a row to
            // edit.
            OpsInDb.Main.GetSS();
            TestDatabase.SetSystemItems(it => { it.ConnectionTimeoutMin = 20; it.GetPackagesIntervalSec = 60; it.AdminEmailPassword = SettingsLogic.EncryptString("почта"); });
            // Stored values below the bounds come back raised: 20 minutes reads as 50 and 60
            // seconds as 180. The password stored encrypted reads back in plain form.
            Assert.Equal(50, OpsInDb.Main.ConnectionTimeoutMin);
            Assert.Equal(180, OpsInDb.Main.GetPackagesIntervalSec());
            Assert.Equal("почта", OpsInDb.Main.GetSS().AdminEmailPassword);

            // Values inside the bounds pass through unchanged.
            TestDatabase.SetSystemItems(it => { it.ConnectionTimeoutMin = 100; it.GetPackagesIntervalSec = 600; });
            Assert.Equal(100, OpsInDb.Main.GetSS().ConnectionTimeoutMin);
            Assert.Equal(600, OpsInDb.Main.GetPackagesIntervalSec());
        }

        [Fact]
        public void ConnectionString_MissingSettings_Named()
        {
            // ApplyNew starts from fresh settings. With only the server set, the single exception
            // message must name both the missing database name and the missing password.
            SharedSettings.ApplyNew();
            SharedSettings.Current.MelviliaDatabaseServer = "127.0.0.1";
            Assert.False(MelviliaDatabaseMaster.ConnDataComplete());
            var ex = Assert.Throws<Exception>(() => MelviliaDatabaseMaster.GetConnectionString());
            Assert.Contains("-Не задано имя БД", ex.Message);
            Assert.Contains("-Не задан пароль", ex.Message);
        }

        [Fact]
        public async Task IncomingFile_StoredInBlocks_ReadBackWhole()
        {
            TestDatabase.Prepare();
            // FileBlockLen is in megabytes. With 1 MiB blocks, 2 MiB + 1000 bytes split into two
            // full blocks and a partial third, which gives the BlocksCount of 3 checked below.
            SharedSettings.Current.FileBlockLen = 1; // блок 1 МБ
            var content = new byte[2 * 1024 * 1024 + 1000];
            new Random(5).NextBytes(content);
            var dir = Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "in.bin"), content);

            int firstBlockId;
            using (var db = new MelviliaDatabaseContext())
            {
                var file = new In_File { RealName = "in.bin", InMessage = new In_Message { ReceiveDate = DateTime.Now, Message_Type = "Документ" } };
                db.In_Files.Add(file);
                // SaveChanges runs before SaveFileInDb, so the file and message rows are already
                // stored when the blocks are written.
                db.SaveChanges();
                Bigger.SaveFileInDb(db, file, Path.Combine(dir, "in.bin"));
                Assert.Equal(3, file.BlocksCount);
                // Reading back starts from the first block's id. ReadFromDbAsync writes out.bin
                // into dir and returns its path, and the result is compared byte for byte with the
                // original.
                firstBlockId = file.FileData.Id;
            }

            var back = await Bigger.ReadFromDbAsync(firstBlockId, "out.bin", dir);
            Assert.Equal(content, File.ReadAllBytes(back));
        }
    }
}
