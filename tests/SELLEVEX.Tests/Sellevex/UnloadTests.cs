// Выгрузка из БД ИПО на диск: запросы (RequestUnloader) и файлы с ЭЦП полученного документа (MelviliaUnloader)
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SELLEVEX.Tests.Database;
using Xunit;

namespace SELLEVEX.Tests.Sellevex
{
    /// <summary>
    /// Runs in the "SharedSettings" collection because the second test changes
    /// `SharedVariables.ExecutableFolder` and the folder settings.
    /// </summary>
    [Collection("SharedSettings")]
    public class UnloadTests
    {
        [Fact]
        public void Request_and_answer_go_to_files_named_after_the_step_and_a_second_unload_gets_its_own_folder()
        {
            TestDatabase.Prepare();
            // A "file added to document" request whose request body is JSON and whose response
            // body is not, to check both ways of writing them out.
            var request = new UserRequest
            {
                RequestTYPE = RequestKind._020_добавление_файла_к_документу,
                PackageId = "p-unload",
                RequestDATE = DateTime.Now,
                ReplyDATE = DateTime.Now,
                ErrorCode = "200",
                IsError = RequestStatus.Положительный_ответ,
                Request = new UserRequestData(RequestDataTypeKind.Запрос, false, "{\"name\":\"a.pdf\",\"size\":3}", "http://router/attach"),
                Response = new UserRequestData(RequestDataTypeKind.Ответ, false, "не json", "http://router/attach"),
            };
            UserRequestRepository.Insert(request);
            // `FileAttachName` becomes part of the folder name, after the step index and step
            // label.
            var row = new RequestOutSending(request.Id, request.IsError, request.RequestTYPE, request.RequestDATE, "200", "", "p-unload", "a1", 1, null, "ORG-0001")
            {
                FileAttachName = "attach1"
            };
            string folder = Path.Combine(Path.GetTempPath(), "sellevex-unload-" + Guid.NewGuid().ToString("N"));

            RequestUnloader.UnloadRequest(SourceFolder.Исходящие, 0, row, folder);
            // The second unload into the same folder must not overwrite the first; it goes to a
            // folder with the suffix `_1`.
            RequestUnloader.UnloadRequest(SourceFolder.Исходящие, 0, row, folder);

            string first = Path.Combine(folder, "0-ОтпрФайла attach1");
            // JSON bodies are written indented by two spaces; the expected text uses
            // `Environment.NewLine`, so the check holds on both Windows and Mono line endings.
            Assert.Equal("{\r\n  \"name\": \"a.pdf\",\r\n  \"size\": 3\r\n}".Replace("\r\n", Environment.NewLine), File.ReadAllText(Path.Combine(first, "Запрос.txt")));
            // A body that is not JSON is written unchanged.
            Assert.Equal("не json", File.ReadAllText(Path.Combine(first, "Ответ.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "0-ОтпрФайла attach1_1", "Запрос.txt")));

            // удаление заявки на маршрутизаторе (папка "В процессе отправки") - тоже в папку своего шага
            var delete = new UserRequest
            {
                RequestTYPE = RequestKind._070_удаление_не_отправленного_на_обработку_пакета, PackageId = "p-unload", RequestDATE = DateTime.Now,
                ReplyDATE = DateTime.Now, ErrorCode = "204", IsError = RequestStatus.Положительный_ответ,
                Request = new UserRequestData(RequestDataTypeKind.Запрос, false, "DELETE p-unload", "DELETE p-unload"),
            };
            UserRequestRepository.Insert(delete);
            // Index 1 and no attach name give the folder name "1-УдалЗаявки", with no attach part.
            RequestUnloader.UnloadRequest(SourceFolder.Исходящие, 1, new RequestOutSending(delete.Id, delete.IsError, delete.RequestTYPE, delete.RequestDATE, "204", "", "p-unload", null, 1, null, null), folder);
            Assert.Equal("DELETE p-unload", File.ReadAllText(Path.Combine(folder, "1-УдалЗаявки", "Запрос.txt")));
        }

        [Fact]
        public async Task Files_of_a_received_document_are_written_with_their_signatures_beside_them()
        {
            TestDatabase.Prepare();
            string dir = Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Files are placed under a fresh executable folder, and `FillFolders` recomputes the
            // program's folders from it.
            SharedVariables.ExecutableFolder = dir;
            SharedSettings.FillFolders();
            File.WriteAllText(Path.Combine(dir, "att1"), "текст письма");
            var message = Repositories.IncomingRepositoryTests.NewInMessage(IncomingDocumentStatus._50_Registered, "ORG-0002");
            var file = new In_File { RealName = "Письмо.txt", AttachName = "attach1", Size = 12, LocalPath = Path.Combine(dir, "att1") };
            int id = In_Message_Repository.Insert(message, new List<In_File> { file }, "{}");
            // The package's `docTransfer` entry matches the stored file by name and by
            // `referenceid` `attach1`, and lists two signature values in Base64.
            string package = "{\"id\":\"" + message.PackageId + "\",\"body\":{\"envelop\":{\"body\":{\"document\":{\"docTransfer\":[" +
                             "{\"name\":\"Письмо.txt\",\"data\":{\"referenceid\":\"attach1\"},\"signature\":[{\"value\":\"AQID\"},{\"value\":\"BAU=\"}]}]}}}}}";
            // A type-400 answer stored against the message id gives the unloader the package JSON
            // it reads the signatures from.
            UserRequestRepository.Insert(new UserRequest
            {
                MelviliaDocumentId = id, PackageId = message.PackageId, RequestTYPE = RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу,
                RequestDATE = DateTime.Now, ReplyDATE = DateTime.Now, IsError = RequestStatus.Положительный_ответ,
                Response = new UserRequestData(RequestDataTypeKind.Ответ, false, package, "u"),
            });

            // папка выгрузки открывается в оболочке; здесь её открыть нечем
            var error = await Record.ExceptionAsync(() => MelviliaUnloader.UnloadFilesInternalAsync(UnloadKind.full, id, message.PackageId, "12/3", DateTime.Today));

            // The unload is accepted with no exception or with only a `Win32Exception`.
            Assert.True(error == null || error is Win32Exception, error?.ToString());
            // Output goes under the application base directory in `Files/<PackageId>`, not under
            // the temp folder.
            string saved = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", message.PackageId);
            string letter = Path.Combine(saved, "Письмо.txt");
            Assert.Equal("текст письма", File.ReadAllText(letter));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(letter + ".sig"));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(letter + ".1.sig"));
            Directory.Delete(saved, true);
        }
    }
}
