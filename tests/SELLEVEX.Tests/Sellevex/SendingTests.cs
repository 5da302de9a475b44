// Отправка исходящего документа, как её ведут папка "Для отправки" (RCSender: заявка на маршрутизаторе) и задача отправки
// (SenderThread: файлы, ЭЦП, отправка пакета на обработку), пакет документа ОАИС: СЭД - стенд-ин Graf (адресат документа 500 - абонент ORG0002),
// маршрутизатор - его заменитель, БД ИПО - MariaDB
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SelleVex.Controller;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.FormatSmdo.PackageCreator;
using SelleVex.GeneralViewModels;
using SelleVex.jalneLio;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SelleVex.Stubs.Graf;
using SELLEVEX.Tests.Controller;
using SELLEVEX.Tests.Database;
using SELLEVEX.Tests.Delo;
using SELLEVEX.View.UserControls.FoldersViewModels;
using SylaVia;
using VellaDor.CryptAPI.Avest;
using Xunit;

namespace SELLEVEX.Tests.Sellevex
{
    [Collection("SharedSettings")]
    public class SendingTests
    {
        /// <summary>
        /// Each test uses its own server because sending marks RC addressees in SED and would
        /// change the data the other tests read; `Lazy` starts a server only when a test first asks
        /// for it.
        /// </summary>
        private static readonly Lazy<GrafServer> _sed = new Lazy<GrafServer>(Sed);
        private static readonly Lazy<GrafServer> _sedOais = new Lazy<GrafServer>(Sed);
        private static readonly Lazy<GrafServer> _sedDelete = new Lazy<GrafServer>(Sed);

        /// <summary>
        /// Своя копия данных стенд-ина на тест (отправка отмечает адресатов РК в СЭД): контакт 90 (адресат РК 500) - абонент ORG0002,
        /// у файла РК 500 подпись, выпущенная от ГосСУОК (в пакет идут только такие)
        /// </summary>
        private static GrafServer Sed() => TestSed.Start(TestSed.AddOfficialSignature,
            classifiers => classifiers["contact"].First(x => (int)x["isnContact"] == 90)["duty"] = "ORG0002");

        /// <summary>
        /// Resets settings, prepares the program, sets the user, the delivery kind (СМДО, isn 40)
        /// and turns off the outgoing-signature check, then loads the document-type and file-type
        /// dictionaries and sets the own abonent to ORG0001. It then connects the crypto layer and
        /// a Graf SED session to the given server, refreshes the "to send" folder and returns RC
        /// 500 with every addressee and file ticked.
        /// </summary>
        private static async Task<DocOut> PrepareAsync(GrafServer sed)
        {
            SharedSettings.ApplyNew();
            await ReceivingTests.PrepareProgram();
            SharedSettings.Current.UserId = 1;
            SharedSettings.Current.DeliveryKindName = "СМДО";
            SharedSettings.Current.DeliveryKindIsn = 40;
            SharedSettings.Current.CheckDocOutSigns = false;
            Assert.True(DictionaryLogic.Download_DocTypes());
            Assert.True(DictionaryLogic.Download_FileTypes());
            SharedSettings.Current.CurrentIdAbonent = DictionaryLogic.FindIdAbonentByOrg("ORG0001");

            AvConnector.Connect();
            Hatiko.Init(DeloApiKind.Graf);
            await Hatiko.CheckConnectionAsync(false, sed.ServerAddress, "", "smdo", "smdo");
            await ListOutToSend.Instance.RefreshAsync(null);
            // `Single` fails the test if RC 500 is missing from the folder or listed more than
            // once.
            DocOut document = ListOutToSend.Instance.Data.Single(x => x.Isn == 500);
            document.AddresseeList.ForEach(x => x.IsChecked = true);
            document.AttachedFileList.ForEach(x => x.IsChecked = true);
            return document;
        }

        /// <summary>
        /// Takes the row with the highest Id for the RC, so when several outgoing rows exist for
        /// one RC the newest one is checked.
        /// </summary>
        private static Out_Message Message(int rcIsn)
        {
            using (var db = new MelviliaDatabaseContext())
                return db.Out_Messages.Where(x => x.Rc_Isn == rcIsn).OrderByDescending(x => x.Id).First();
        }

        [Fact]
        public async Task Document_is_registered_on_the_router_then_after_a_pause_its_file_and_signature_are_sent_and_the_addressee_gets_it()
        {
            DocOut document = await PrepareAsync(_sed.Value);

            // This step only registers the request on the router, so the status is "request
            // accepted by router" and the file is still unsent.
            Assert.True(await RCSender.SendDocumentAsync(false, document, new List<string>()));
            Out_Message message = Message(500);
            Assert.Equal(OutMessageStatus.ЗаявкаПринятаМарш, message.Status);

            // пользователь приостановил отправку (папка "В процессе отправки"): проход задачи ничего не отправляет
            Out_Message_Repository.SetStatus(message, OutMessageStatus.ЗапросНаОстановОтправДокум);
            // With a stop request set, the pass changes the status to "stopped by user" and leaves
            // the file at `Создана`.
            await SenderThread.Instance.SendAcceptedMessagesAsync(CancellationToken.None);
            message = Message(500);
            Assert.Equal(OutMessageStatus.ОтправДокумОстановПользов, message.Status);
            Assert.Equal(SentStatusKind.Создана, Out_File_Repository.SelectFilesByMessageId(message.Id).Single().SentStatus);

            // и продолжил её
            Out_Message_Repository.SetStatus(message, OutMessageStatus.ОтправДокумПродолжПользов);
            // After "continued by user", the same pass sends the file and its signatures.
            await SenderThread.Instance.SendAcceptedMessagesAsync(CancellationToken.None);

            message = Message(500);
            Assert.Equal(OutMessageStatus.ДокумУспешнОтправл, message.Status);
            Assert.NotNull(message.Send_Date);
            Out_File file = Out_File_Repository.SelectFilesByMessageId(message.Id).Single();
            Assert.Equal(SentStatusKind.Успешно, file.SentStatus);
            Assert.All(Out_Eds_Repository.SelectEdsesByFileId(file.Id), x => Assert.Equal(SentStatusKind.Успешно, x.SentStatus));
            // The package must reach ORG0002's incoming list exactly once under the message's
            // `PackageId`, with one attachment.
            JToken received = TestAbonent.Org2.Incoming().Single(x => (string)x["id"] == message.PackageId);
            Assert.Single(received["attachments"]);

            // в папке "Все отправленные" документ с его файлом: по нему проверяется ЭЦП отправленного
            using (var db = new MelviliaDatabaseContext())
                await ListOutAllSent.Instance.RefreshAsync(db);
            // The file id shown in "Все отправленные" must match the stored file row.
            Assert.Equal(file.Id, ListOutAllSent.Instance.Data.Single(x => x.Id == message.Id).AttachedFileList.Single().Id);
        }

        [Fact]
        public async Task Package_deleted_in_the_sending_folder_returns_the_document_to_the_folder_to_send()
        {
            DocOut document = await PrepareAsync(_sedDelete.Value);
            Assert.True(await RCSender.SendDocumentAsync(false, document, new List<string>()));
            await ListOutToSend.Instance.RefreshAsync(null);
            // After sending, RC 500 has left the "to send" folder.
            Assert.DoesNotContain(ListOutToSend.Instance.Data, x => x.Isn == 500);

            // как удаление заявки в папке "В процессе отправки": заявка удалена на маршрутизаторе, у адресатов в СЭД снимается дата отправки
            Out_Message message = Message(500);
            Assert.True(HttpContext.DeleteRequest(message.PackageId, true, out _, out _));
            // The private static method is found by name through reflection; if it is renamed or
            // its parameters change, `GetMethod` or `Invoke` fails and so does the test.
            await (Task)typeof(Folder_2_Out_Sending_ViewModel).GetMethod("MakeChangesToSedAddresatesAsync", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { message, "<удаление заявки/>", true });

            await ListOutToSend.Instance.RefreshAsync(null);
            // Once the send dates are cleared, RC 500 is listed for sending again.
            Assert.Contains(ListOutToSend.Instance.Data, x => x.Isn == 500);
        }

        [Fact]
        public void Sending_task_does_not_start_while_the_licence_is_refused()
        {
            SharedSettings.ApplyNew();
            TestDatabase.Prepare();
            SharedSettings.Current.CurrentOrganizationId = "ORG0001";
            // The licence date is a year ahead, so the refusal comes from the key, not from
            // expiry.
            Melvilia_Licence_Repository.SaveLicence("ключ, который проверка не примет", DateTime.Today.AddYears(1));

            SenderThread.Instance.Initialize();

            Assert.False(SenderThread.Instance.IsInitialized);
        }

        [Fact]
        public async Task Oais_document_is_packaged_with_all_its_files()
        {
            await PrepareAsync(_sedOais.Value);
            // The OAIS delivery kind is set to 40, the same isn that `PrepareAsync` gives the
            // delivery kind, so RC 500 appears in the OAIS folder too.
            TestDatabase.SetSystemItems(it => it.DeliveryKindOaisIsn = 40);

            // как RCSender в потоке получения: документы вида доставки ОАИС и пакет заявки на всех адресатов
            await ListOutToSendOais.Instance.RefreshAsync(null);
            DocOut document = ListOutToSendOais.Instance.Data.Single(x => x.Isn == 500);
            // A fresh folder under the temp folder for each run keeps package files of different
            // runs apart.
            string folder = Path.Combine(SharedSettings.FolderTemp, "_" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            OutPackage package = await OutPackageCreator.CreateRegistrationPackageAsync(
                new OutPackageCreatorParams(document.AddresseeList, Guid.NewGuid(), document, folder, false, true), false);

            Assert.Equal("ORG0002", package.PackageContent.Envelop.Header.Receiver.Single().Id);
            // The package carries exactly one file, isn 503.
            Assert.Equal(503, package.Files.Single().Isn);
        }
    }
}
