/*
 * Builds outgoing messages and the router requests that sending writes for them. It checks what
 * the sending folder lists for a message and which OAIS messages are still taken for sending. One
 * test logs the four sending steps plus an incoming confirmation tied to the same document. It
 * then expects the Outgoing folder to list only the four steps, while the two package ids together
 * still find all five requests. The other test moves an OAIS message to sent through SetSendDate
 * and SetStatus and shows that it leaves the in-progress list.
 */
using System;
using System.Linq;
using SELLEVEX.Tests.Database;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using Xunit;

namespace SELLEVEX.Tests.Repositories
{
    /// <summary>
    /// Исходящие документы: записи отправки и запросы к маршрутизатору, как их пишет отправка (RCSender) и читают папки
    /// </summary>
    [Collection("SharedSettings")]
    public class OutgoingRepositoryTests
    {
        /// <summary>
        /// Each call makes a new GUID. PackageId is "pkg-" plus that GUID, and the fixed
        /// registration number, date and contents fill the remaining fields.
        /// </summary>
        internal static Out_Message NewOutMessage(OutMessageStatus status, bool isOais)
        {
            var guid = Guid.NewGuid().ToString();
            return new Out_Message
            {
                Message_Guid = guid, PackageId = "pkg-" + guid, Message_Type = MessageType.Document, DateSent = DateTime.Now,
                Regnum = "01-02/3", Docdate = DateTime.Today, Contents = "Письмо", Status = status, StatusDate = DateTime.Now, IsOais = isOais
            };
        }

        /// <summary>
        /// Builds a request or response payload of "{}" for the "api/receiver" endpoint. Only the
        /// kind differs between the two sides.
        /// </summary>
        private static UserRequestData Data(RequestDataTypeKind kind) => new UserRequestData(kind, false, "{}", "api/receiver");

        [Fact]
        public void SentDocument_RequestsOfEachStep_ListedForSendingFolderOnly()
        {
            TestDatabase.Prepare();
            var message = NewOutMessage(OutMessageStatus.ИдетОтправДокум, false);
            int id = Out_Message_Repository.Insert(message);
            var file = new Out_File { Message_Id = id, Name = "a.pdf", AttachName = "a.pdf", Size = 10, CountEDS = 1 };
            Out_File_Repository.Insert(file);

            // шаги отправки: заявка, файл, ЭЦП (неуспешно), отправка на обработку
            UserRequestRepository.Insert(new UserRequest(message, "201", Data(RequestDataTypeKind.Запрос), Data(RequestDataTypeKind.Ответ), true, null));
            // The file step is passed the file and the message's PackageId, so it can later be
            // matched to the file by MelviliaFileId.
            UserRequestRepository.Insert(new UserRequest(file, "200", null, Data(RequestDataTypeKind.Запрос), Data(RequestDataTypeKind.Ответ), true, message.PackageId, DateTime.Now));
            // The signature step is logged as failed (false, code 500) and later has to show a
            // negative-response status.
            UserRequestRepository.Insert(new UserRequest(message, file, "500", "ошибка", Data(RequestDataTypeKind.Запрос), Data(RequestDataTypeKind.Ответ), false, message.PackageId, DateTime.Now));
            UserRequestRepository.Insert(new UserRequest(message, "200", null, Data(RequestDataTypeKind.Запрос), Data(RequestDataTypeKind.Ответ), true, message.PackageId, DateTime.Now));
            // подтверждение входящей квитанции к тому же документу - не запрос отправки
            UserRequestRepository.Insert_In_ConfirmPackage("rcp-" + message.PackageId, "u", "{}", "u", "{}", System.Net.HttpStatusCode.OK, "c1", message.PackageId, id, "org1", null);

            // The request types are sorted before comparing, so the check does not depend on the
            // order the repository returns them.
            var listed = UserRequestRepository.GetByMessageId2(SourceFolder.Исходящие, id).ToList();
            Assert.Equal(new[] { RequestKind._010_создание_заявки_на_отправку_документа, RequestKind._020_добавление_файла_к_документу,
                                 RequestKind._030_добавление_ЭЦП_к_документу, RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку },
                         listed.Select(x => x.RequestType).OrderBy(x => x).ToArray());
            // The failed step is found through both the file id and the request kind, and its
            // IsError must be Отрицательный_ответ.
            Assert.Equal(RequestStatus.Отрицательный_ответ, listed.Single(x => x.MelviliaFileId == file.Id && x.RequestType == RequestKind._030_добавление_ЭЦП_к_документу).IsError);
            using (var db = new MelviliaDatabaseContext())
                Assert.Equal(4, UserRequestRepository.SelectByMessagesIds(db, new[] { id }).Count);
            // All five inserted requests are found by the two package ids together, so the
            // confirmation is stored and only kept out of the folder list.
            Assert.Equal(5, UserRequestRepository.GetByPackageId(message.PackageId).Count() + UserRequestRepository.GetByPackageId("rcp-" + message.PackageId).Count());
        }

        [Fact]
        public void OaisSending_TakesOaisMessagesStillInProgress()
        {
            TestDatabase.Prepare();
            // Three OAIS messages in different statuses and one non-OAIS one. Only the first two
            // are expected on the in-progress list.
            int accepted = Out_Message_Repository.Insert(NewOutMessage(OutMessageStatus.ЗаявкаПринятаМарш, true));
            int stopping = Out_Message_Repository.Insert(NewOutMessage(OutMessageStatus.ЗапросНаОстановОтправДокум, true));
            int sent = Out_Message_Repository.Insert(NewOutMessage(OutMessageStatus.ДокумУспешнОтправл, true));
            int notOais = Out_Message_Repository.Insert(NewOutMessage(OutMessageStatus.ИдетОтправДокум, false));

            var ids = Out_Message_Repository.Select_Actual_User_Messages_List_Oais().Select(x => x.Id).ToList();
            Assert.Contains(accepted, ids);
            Assert.Contains(stopping, ids);
            Assert.DoesNotContain(sent, ids);
            Assert.DoesNotContain(notOais, ids);

            // отправлено: статус и дата отправки
            var message = Out_Message_Repository.SelectById(accepted);
            // The send date is set before the status becomes "sent". After that the message must
            // drop off the list and have a non-null Send_Date.
            Out_Message_Repository.SetSendDate(message, DateTime.Now);
            Out_Message_Repository.SetStatus(message, OutMessageStatus.ДокумУспешнОтправл);
            Assert.DoesNotContain(accepted, Out_Message_Repository.Select_Actual_User_Messages_List_Oais().Select(x => x.Id));
            // The lookup uses the upper-cased GUID, so Select must match the GUID regardless of
            // case.
            Assert.NotNull(Out_Message_Repository.Select(message.Message_Guid.ToUpper(), false).Send_Date);
            // With the second argument true, the same GUID yields null.
            Assert.Null(Out_Message_Repository.Select(message.Message_Guid, true));
        }
    }
}
