/*
 * Builds an outgoing registration package for the document with Isn 500 in ListOutToSend, as
 * sending does. It checks the exported file and the JSON the router would get, then reads that
 * JSON back through ReceiptTests.Delivered as the addressee would. DocumentToSendAsync resets the
 * work dir and settings, connects TestSed, stores a three-organization and one-file-type
 * dictionary locally, and loads the outgoing list. CreateAsync runs OutPackageCreator into a new
 * SEND subfolder. The second test alters one thing per case and expects creation to fail with a
 * given ErrorCode or message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelleVex.Controller;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.FormatSmdo.PackageCreator;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SELLEVEX.Tests.Delo;
using VellaDor;
using VellaDor.CryptAPI.Avest;
using Xunit;

namespace SELLEVEX.Tests.FormatSmdo
{
    /// <summary>
    /// Исходящий пакет из РК 500 стенд-ина Graf: документ к отправке - из папки "Для отправки" (ListOutToSend),
    /// пакет - OutPackageCreator, как при отправке (RCSender); JSON пакета - в форме маршрутизатора и обратно
    /// </summary>
    [Collection("SharedSettings")]
    public class OutgoingPackageTests
    {
        /// <summary>
        /// Produces a dictionary organization in the router's subscriber shape with IsReal already
        /// set. The fullName.ru of ORG-SELF is later expected as the author organization name.
        /// </summary>
        private static object Org(string code, string id, string name) => new
        {
            id, status = "A", smdoCode = code, subscriberStatus = "Active", IsReal = true,
            organization = new { id, orgType = new { code = 1 }, fullName = new { ru = name } },
        };

        private static async Task<DocOut> DocumentToSendAsync()
        {
            // Every call starts from a new work dir and new SharedSettings, so each failure case
            // gets an unaltered document. CurrentOrganizationId must be ORG-SELF because it comes
            // out as the envelope sender id.
            SettingsStorage.SetWorkDir(Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N")));
            SharedSettings.ApplyNew();
            SharedSettings.Current.CurrentOrganizationId = "ORG-SELF";
            await TestSed.ConnectAsync();
            AvConnector.CheckAvestIsInstalled(); // тип CSP для хеша BELT, как при подключении к Avest на старте
            // ORG1 / SMDO-0001 is the document's addressee. Org12983 is the code the second test
            // adds as an extra addressee, which is expected to be refused.
            string orgs = JsonConvert.SerializeObject(new[]
            {
                Org("ORG-SELF", "ORG0", "Наша организация"), Org("SMDO-0001", "ORG1", "Министерство связи"), Org("Org12983", "NRPA", "АИС НРПА"),
            });
            // Only .txt is registered as a file type, which matches the Письмо.txt file of
            // document 500.
            string fileTypes = "[{\"name\":\"Текст\",\"extension\":\".txt\",\"rowId\":\"1\"}]";
            DictionaryHelper.Save(DictionaryTypeKind.Organizations, ref orgs, out _);
            DictionaryHelper.Save(DictionaryTypeKind.FileTypes, ref fileTypes, out _);
            // ReadFromLocalStore comes after both saves, so DictionaryLogic holds the new lists
            // before the package creator resolves addressees.
            DictionaryLogic.ReadFromLocalStore();

            // Single throws if the document with Isn 500 is missing from the refreshed list or
            // appears twice.
            await ListOutToSend.Instance.RefreshAsync(null);
            var doc = ListOutToSend.Instance.Data.Single(x => x.Isn == 500);
            doc.AttachedFileList.ForEach(x => x.IsChecked = true); // файлы, отмеченные к отправке
            return doc;
        }

        /// <summary>
        /// Each package gets its own GUID-named folder under WorkDir/SEND. The task is returned
        /// without awaiting, so any exception reaches the caller's await or ThrowsAnyAsync.
        /// </summary>
        private static Task<OutPackage> CreateAsync(DocOut doc)
        {
            string folder = Path.Combine(SettingsStorage.WorkDir, "SEND", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return OutPackageCreator.CreateRegistrationPackageAsync(
                new OutPackageCreatorParams(doc.AddresseeList, Guid.NewGuid(), doc, folder, false, false), false);
        }

        [Fact]
        public async Task DocumentPackage_FromSedCard_ToRouterJsonAndBack()
        {
            var doc = await DocumentToSendAsync();
            // A document from ListOutToSend is expected to be typed Document. One failure case
            // changes it to DocumentAnswer.
            Assert.Equal(MessageType.Document, doc.Type);

            var package = await CreateAsync(doc);

            // файл выгружен под своим описанием, хеш BELT; из двух подписей - только от ГосСУОК
            var file = package.Files.Single();
            Assert.Equal("Стенд-ин СЭД: текст тестового исходящего письма.", File.ReadAllText(file.Path));
            Assert.Equal("Письмо.txt", Path.GetFileName(file.Path));
            // The package hash must equal the BELT hash recomputed from the exported file.
            Assert.Equal(BeltCalculator.CalcBeltOfFile(file.Path), file.Hash);
            // With a single file, FilesSize equals that file's length and FilesCount is 1.
            Assert.Equal(new FileInfo(file.Path).Length, package.FilesSize());
            Assert.Equal(1, package.FilesCount());
            // The one signature kept is the one with Isn 507.
            Assert.Equal(507, file.Edses.Single().Isn);

            // Parsing the serialized package as JObject checks the wire field names the router
            // sees, not the C# property names.
            var sent = JObject.Parse(JsonConvert.SerializeObject(package));
            // The router address uses the abonent id ORG1. The envelope receiver below uses
            // SMDO-0001, the SMDO code of the same dictionary entry.
            Assert.Equal("ORG1", (string)sent["to"].Single()["idAbonent"]);
            Assert.Equal("SMDO~1.0.0", (string)sent["headerId"]);
            var envelop = sent["body"]["envelop"];
            Assert.Equal("SDIP-2.1.1", (string)envelop["type"]);
            Assert.Equal("Исх. № 1 от 02.05.2024", (string)envelop["subject"]);
            Assert.Equal(1, (int)envelop["header"]["msg_type"]);
            // msg_acknow 2 is the value the incoming side reads as MsgAckNowKind.Необходимо.
            Assert.Equal(2, (int)envelop["header"]["msg_acknow"]);
            Assert.Equal("ORG-SELF", (string)envelop["header"]["sender"]["id"]);
            Assert.Equal("SMDO-0001", (string)envelop["header"]["receiver"].Single()["id"]);
            var document = envelop["body"]["document"];
            Assert.Equal("500", (string)document["idnumber"]);
            Assert.Equal("Письмо", (string)document["kind"]);
            Assert.Equal(1, (int)document["pages"]);
            Assert.Equal("2024-05-02", (string)document["regNumber"]["regdate"]);
            var transfer = document["docTransfer"].Single();
            Assert.Equal("attach1", (string)transfer["data"]["referenceid"]);
            // data.value is null and referenceid names the attachment, so file content travels as
            // an attachment rather than inline.
            Assert.Equal(JTokenType.Null, transfer["data"]["value"].Type);
            // Only the official signature's base64 value appears in the JSON.
            Assert.Equal(TestSed.OfficialSignature, (string)transfer["signature"].Single()["value"]);
            var author = document["author"].Single()["organizationWithSign"];
            Assert.Equal("Наша организация", (string)author["organization_string"]);
            Assert.Equal("Иванов И.И.", (string)author["officialPersonWithSign"].Single()["name"]["value"]);

            // адресат получает тело пакета от маршрутизатора без изменений
            var received = ReceiptTests.Delivered(new JObject
            {
                ["id"] = "p1", ["from"] = new JObject { ["idAbonent"] = "ORG0" }, ["to"] = sent["to"][0],
                ["headerId"] = sent["headerId"], ["Ack"] = false, ["confirmId"] = "c1", ["dateSent"] = sent["dateSent"],
                ["attachments"] = new JArray(new JObject { ["id"] = "a1", ["name"] = "attach1", ["size"] = file.Size.ToString() }),
                ["body"] = sent["body"],
            });
            // The body reaches the addressee exactly as sent. from, confirmId and attachments are
            // filled in by hand, as the router would add them, and the attachment size is the file
            // Size as a string.
            Assert.Equal("ORG0", received.From.IdAbonent);
            Assert.Equal("attach1", received.Attachments.Single().Name);
            Assert.Equal(MessageType.Document, (MessageType)received.Body.Envelop.Header.Msg_Type);
            var inDocument = received.Body.Envelop.Body.Document;
            Assert.Equal("1", inDocument.RegNumber.Value);
            var inTransfer = inDocument.DocTransfer.Single();
            Assert.Equal("Письмо.txt", inTransfer.Name);
            Assert.Equal("attach1", inTransfer.Data.referenceid);
            var signature = inTransfer.Signatures.Single();
            Assert.Equal(Convert.FromBase64String(TestSed.OfficialSignature), signature.Value);
            // SignTime is compared in UTC against the time stored for that signature in TestSed.
            Assert.Equal(new DateTime(2027, 3, 1, 10, 20, 30, DateTimeKind.Utc), signature.SignTime?.ToUniversalTime());
        }

        [Fact]
        public async Task Checks_FilesAddresseesMessageTypeAndSignatures_StopThePackage()
        {
            // Loads a fresh document, applies one change, and expects creation to throw.
            // ThrowsAnyAsync also accepts derived types, and the exception is returned so its code
            // and message can be checked.
            async Task<Exception> Fails(Action<DocOut> change)
            {
                var doc = await DocumentToSendAsync();
                change(doc);
                return await Assert.ThrowsAnyAsync<Exception>(() => CreateAsync(doc));
            }

            // With no files checked for sending, the expected code is NO_FILES_SELECTED.
            var noFiles = await Fails(d => d.AttachedFileList.ForEach(x => x.IsChecked = false));
            Assert.Equal(ErrorCode.NO_FILES_SELECTED, Assert.IsType<CustomException>(noFiles).ErrCode);

            // An error on the first file gives FILES_WITH_ERRORS_SELECTED.
            var badFile = await Fails(d => d.AttachedFileList[0].AddToErrorList(FileOutError.InvalidFileName));
            Assert.Equal(ErrorCode.FILES_WITH_ERRORS_SELECTED, Assert.IsType<CustomException>(badFile).ErrCode);

            // Adding the Org12983 organization as an addressee also gives
            // FILES_WITH_ERRORS_SELECTED, and the message must name it.
            var nrpa = await Fails(d => d.AddresseeList.Add(new Addressee(0, "АИС НРПА", "Org12983", "", false)));
            Assert.Equal(ErrorCode.FILES_WITH_ERRORS_SELECTED, Assert.IsType<CustomException>(nrpa).ErrCode);
            Assert.Contains("АИС НРПА", nrpa.Message);

            // Every addressee is replaced with a code absent from the dictionary, which must
            // produce the not-found message.
            var unknown = await Fails(d => d.AddresseeList = d.AddresseeList.Select(x => new Addressee(0, "?", "ORG-NONE", "", false)).ToList());
            Assert.Contains("не найдены в справочнике НЦЭУ", unknown.Message);

            var answer = await Fails(d => d.Type = MessageType.DocumentAnswer); // РК без реквизита SMDO_DOCPARENT
            Assert.Equal(ErrorCode.NO_REACT, Assert.IsType<CustomException>(answer).ErrCode);

            // This lambda ignores d and changes SharedSettings.Current instead. It is the last
            // case, so no later case sees the flag.
            var unsigned = await Fails(d => SharedSettings.Current.SendOnlySomeSigns = true); // вид подписи РК - не "Утверждающая"
            Assert.Equal(ErrorCode.SOME_FILES_NOT_SIGNED, Assert.IsType<CustomException>(unsigned).ErrCode);
        }
    }
}
