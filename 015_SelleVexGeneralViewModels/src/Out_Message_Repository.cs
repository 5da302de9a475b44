/*
 * Reads and writes outgoing-message rows through MelviliaDatabaseContext and turns them into
 * DocOutSending view models with their addressees, files and user requests. Most methods open a
 * context of their own and dispose it before returning. The three methods that take a db argument
 * leave the context's lifetime to the caller. The update methods either attach an Out_Message the
 * caller already holds and change it, or reload the row by Id and change it.
 * SelectMessagesForOutSending builds the full list of unfinished messages in batched queries,
 * SelectMessagesForOutSendingToUpdate adds only the messages whose ids the caller does not list
 * yet, and SelectMessages_AllSentAsync returns the rows the first one leaves out.
 */
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.GeneralViewModels
{
    public static class Out_Message_Repository
    {
        /// <summary>
        /// Adds the message and saves it at once, then returns message.Id read after SaveChanges,
        /// so a key the store generates is already written back onto the entity.
        /// </summary>
        public static int Insert(Out_Message message)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                db.Out_Messages.Add(message);
                db.SaveChanges();

                return message.Id;
            }
        }

        /// <summary>
        /// Finds the first message whose Message_Guid equals msg_Id, ignoring case, or returns
        /// null. With emptySendDate true, only rows whose Send_Date is still null can match, so a
        /// message that has gone through SetSendDate is no longer found. The query has no ordering,
        /// so if several rows match, which one comes back is up to the database.
        /// </summary>
        public static Out_Message Select(string msg_Id, bool emptySendDate)
        {
            Out_Message result;
            using (var db = new MelviliaDatabaseContext())
            {
                if (emptySendDate)
                {
                    result = db.Out_Messages.Where(x => x.Message_Guid.Equals(msg_Id, StringComparison.OrdinalIgnoreCase) && x.Send_Date == null).FirstOrDefault();
                }
                else
                {
                    result = db.Out_Messages.Where(x => x.Message_Guid.Equals(msg_Id, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup as Select, but it matches on PackageId instead of Message_Guid.
        /// searchWithOnlyEmptySendDate limits the match to rows not yet given a send date. It
        /// returns null when nothing matches.
        /// </summary>
        public static Out_Message SelectByParentId(string parentId, bool searchWithOnlyEmptySendDate)
        {
            Out_Message result;
            using (var db = new MelviliaDatabaseContext())
            {
                if (searchWithOnlyEmptySendDate)
                {
                    result = db.Out_Messages.Where(x => x.PackageId.Equals(parentId, StringComparison.OrdinalIgnoreCase) && x.Send_Date == null).FirstOrDefault();
                }
                else
                {
                    result = db.Out_Messages.Where(x => x.PackageId.Equals(parentId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                }
            }
            return result;
        }

        /// <summary>
        /// AsNoTracking loads the row without change tracking, unlike Select and SelectByParentId.
        /// It returns null for an unknown Id.
        /// </summary>
        public static Out_Message SelectById(int Id)
        {
            Out_Message result;
            using (var db = new MelviliaDatabaseContext())
            {
                result = db.Out_Messages.AsNoTracking().Where(x => x.Id == Id).FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// The caller owns db and must keep it alive until the list is built. BaseRepo builds the
        /// filter from the date range and the cardRegIsnList ids, and the list is materialized
        /// here.
        /// </summary>
        public static List<Out_Message> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo, List<int> cardRegIsnList)
        {
            // This empty list is replaced by the query result below, so an empty result comes from
            // ToList and never from this line.
            List<Out_Message> result = new List<Out_Message>();

            var predicate = BaseRepo.CreatePredicateForOutMessageDoubleDate(dateFrom, dateTo, cardRegIsnList);
            result = db.Out_Messages.Where(predicate).ToList();
            return result;
        }

        /// <summary>
        /// Returns the non-Oais messages of the current user, as read from
        /// SharedSettings.Current.UserId when the query runs, that are in one of the four listed
        /// in-progress statuses.
        /// </summary>
        public static List<Out_Message> Select_Actual_User_Messages_List()
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // All conditions go into one Where, so the filtering happens in the query and not
                // in memory.
                var data = db.Out_Messages.Where(x => ((x.Status == OutMessageStatus.ЗаявкаПринятаМарш || x.Status == OutMessageStatus.ОтправДокумПродолжПользов || x.Status == OutMessageStatus.ИдетОтправДокум || x.Status == OutMessageStatus.ЗапросНаОстановОтправДокум) && (x.UserIdMELVILIA == SharedSettings.Current.UserId) && (x.IsOais == false))).ToList();
                return data;
            }
        }

        /// <summary>
        /// Takes the same four statuses as Select_Actual_User_Messages_List, but only for rows with
        /// IsOais true, and with no user filter, so it returns Oais messages of every user.
        /// </summary>
        public static List<Out_Message> Select_Actual_User_Messages_List_Oais()
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var data = db.Out_Messages.Where(x => ((x.Status == OutMessageStatus.ЗаявкаПринятаМарш || x.Status == OutMessageStatus.ОтправДокумПродолжПользов || x.Status == OutMessageStatus.ИдетОтправДокум || x.Status == OutMessageStatus.ЗапросНаОстановОтправДокум) && (x.IsOais == true))).ToList();
                return data;
            }
        }

        /// <summary>
        /// Reloads the row by id and sets Hidden. An unknown id returns quietly, with no save and
        /// no log entry. fk goes only into the trace text. Unlike SetHidden, this method leaves
        /// CHANGE_DATE as it is.
        /// </summary>
        public static void Update_Hidden(LogicFolderKind fk, int id, bool hidden)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var om = db.Out_Messages.FirstOrDefault(x => x.Id == id);
                if (om == null) return;
                om.Hidden = hidden;
                db.SaveChanges();
                // The trace entry is written only after SaveChanges succeeds, and it records the
                // folder kind, the PackageId and the new hidden flag.
                LoggerBase<TraceLogger>.Instance.Write(String.Format("Изменение видимости пакета ({0}) {1} -> скрыт: '{2}'", fk, om.PackageId, hidden), "Update_Hidden");
            }
        }

        /// <summary>
        /// Attaches the caller's entity as unchanged and then sets its fields. SaveChanges then
        /// writes only the properties that differ from the values the entity had when it was
        /// attached. The caller's object itself is changed.
        /// </summary>
        public static void SetStatus(Out_Message message, OutMessageStatus status, string errorText = "", string errorCode = "")
        {
            using (var db = new MelviliaDatabaseContext())
            {
                db.Out_Messages.Attach(message);
                message.Status = status;
                // StatusDate and CHANGE_DATE each read DateTime.Now separately, so the two stored
                // times can differ by a few ticks.
                message.StatusDate = DateTime.Now;
                message.CHANGE_DATE = DateTime.Now;

                // Empty or null errorText keeps the previous ErrorText, so this method cannot
                // clear an error; IncrementProgress is the method here that resets both error
                // fields to empty.
                if (!string.IsNullOrEmpty(errorText))
                    message.ErrorText = errorText;

                if (!string.IsNullOrEmpty(errorCode))
                    message.ErrorCode = errorCode;

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Same change as Update_Hidden, but it also stamps CHANGE_DATE and writes no log. A
        /// missing messageId is ignored.
        /// </summary>
        public static void SetHidden(int messageId, bool hiddenStatus)
        {
            using (MelviliaDatabaseContext context = new MelviliaDatabaseContext())
            {
                var message = context.Out_Messages.FirstOrDefault(x => x.Id == messageId);
                if (message != null)
                {
                    message.Hidden = hiddenStatus;
                    message.CHANGE_DATE = DateTime.Now;
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// The new value is the caller's copy plus one, not the stored value plus one. For example,
        /// a copy holding 3 writes 4, even if the database already holds 5. A successful step also
        /// clears ErrorCode and ErrorText.
        /// </summary>
        public static void IncrementProgress(Out_Message message)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                db.Out_Messages.Attach(message);
                message.SentProgressValue++;
                message.ErrorCode = "";
                message.ErrorText = "";
                message.CHANGE_DATE = DateTime.Now;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Writes only Send_Date through the attached entity. Once the date is set, Select and
        /// SelectByParentId called with the empty-date flag no longer return this message.
        /// </summary>
        public static void SetSendDate(Out_Message message, DateTime date)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                db.Out_Messages.Attach(message);
                message.Send_Date = date;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Builds a DocOutSending for every message that is not in status ДокумУспешнОтправл and
        /// has DateSent on or after trackedDate. Files, addressees and requests are fetched in one
        /// query per kind for all message ids, not one query per message. The caller owns db.
        /// </summary>
        public static async Task<List<DocOutSending>> SelectMessagesForOutSending(MelviliaDatabaseContext db, DateTime trackedDate)
        {
            List<DocOutSending> messagesSent = new List<DocOutSending>();
            

            db.Faster();
            // Projects to an anonymous type so that only the columns DocOutSending needs are read,
            // and no full tracked entities are loaded.
            var tempMessages = await db.Out_Messages.Where(x => x.Status != OutMessageStatus.ДокумУспешнОтправл && x.DateSent >= trackedDate)
                .Select(x => new
                {
                    x.Id,
                    x.Rc_Kind,
                    x.Regnum,
                    x.Docdate,
                    x.Contents,
                    x.DateSent,
                    x.Status,
                    x.StatusDate,
                    x.SentProgressValue,
                    x.SentProgressTotal,
                    x.ErrorCode,
                    x.ErrorText,
                    x.UserIdMELVILIA,
                    x.Message_Type,
                    x.Hidden,
                    x.IsOais,
                    x.Rc_Isn
                }).ToArrayAsync();
            // ids feeds the three batch lookups below. With no matching messages it is empty, and
            // the loops add nothing.
            var ids = tempMessages.Select(x => x.Id).ToArray();
            var files = Out_File_Repository.SelectByMessagesIds(db, ids);
            var addresss = Out_Addressee_Repository.SelectByMessagesIds(db, ids);
            var requests = UserRequestRepository.SelectByMessagesIds(db, ids);

            // First pass: collect the file ids that the request kinds 020, 030, 430 and 410 refer
            // to, so that all of those files can be loaded in one query before the second pass
            // needs them.
            var fileClientIds = new List<int>();
            foreach (var message in tempMessages)
            {
                var mRequests = requests.Where(x => x.MelviliaDocId.Value == message.Id).ToList();
                foreach (var request in mRequests)
                {
                    // Requests with no MelviliaFileId add nothing here. In the second pass their
                    // file stays null, which gives empty file and attach names.
                    if (request.MelviliaFileId != null)
                    {
                        var requestType = request.RequestType;
                        switch (requestType)
                        {
                            case RequestKind._020_добавление_файла_к_документу:
                            case RequestKind._030_добавление_ЭЦП_к_документу:
                            case RequestKind._430_подтверждение_получения_одного_пакета:
                            case RequestKind._410_Получение_Вложения:
                                fileClientIds.Add(request.MelviliaFileId.Value);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Distinct drops duplicates, for example when several requests point at the same file,
            // so each file id is sent to the query only once.
            var fileClients = Out_File_Repository.SelectFilesByIds(db, fileClientIds.Distinct().ToArray());

            // Second pass: assemble each document from the data already loaded. No further
            // database calls happen in this loop.
            foreach (var message in tempMessages)
            {
                var doc = new DocOutSending(message.Id, message.Rc_Isn, message.Rc_Kind, message.Regnum, message.Docdate, message.Contents, message.DateSent,
                    message.Status, message.StatusDate, message.SentProgressValue, message.SentProgressTotal, message.ErrorCode,
                    message.ErrorText, message.UserIdMELVILIA, message.Message_Type, message.Hidden, message.IsOais);


                var mAdresse = addresss.Where(x => x.Message_Id == message.Id);
                foreach (var address in mAdresse)
                {
                    doc.Addresses.Add(new AddressOutSending(address.Name, address.Smdo_Code, address.IdAbonent, address.Delo_Status));
                }

                var mFiles = files.Where(x => x.Message_Id == message.Id);
                foreach (var file in mFiles)
                {
                    // The cast to byte keeps only the low 8 bits in the default unchecked context,
                    // so a CountEDS of 300 would show as 44.
                    doc.Files.Add(new FileOutSending(file.Name, file.AttachName, file.Size, (byte)file.CountEDS));
                }

                // Requests are matched to the message by MelviliaDocId, the same key the first
                // pass used to collect file ids.
                var mRequests = requests.Where(x => x.MelviliaDocId.Value == message.Id).ToList();
                foreach (var request in mRequests)
                {
                    Out_File_DTO file = null;
                    var messageGuid = string.Empty;
                    var attachRealId = string.Empty;
                    var attachClientId = string.Empty;
                    int attachCrControlCode = 0;
                    string packageId = string.Empty;

                    var requestType = request.RequestType;
                    // Each request kind fills the display strings with its own identifiers: msg_id
                    // for 010, packageId for most kinds, and attachId for 030, 410 and 430. Only
                    // 010 and 020 set attachClientId. Kinds not listed leave all three strings
                    // empty.
                    switch (requestType)
                    {
                        case RequestKind._010_создание_заявки_на_отправку_документа:
                            
                            messageGuid = $"msg_id {request.MessageGuid}";
                            attachRealId = $"msg_id {request.MessageGuid}";
                            attachClientId = $"packageId {request.PackageId}";
                            break;
                        case RequestKind._020_добавление_файла_к_документу:
                            // The file is taken from the preloaded fileClients, not queried again.
                            // An id that was not found gives null.
                            file = !request.MelviliaFileId.HasValue ? null : fileClients.FirstOrDefault(x => x.Id == request.MelviliaFileId.Value);
                            messageGuid = $"packageId {request.PackageId}";
                            attachRealId = $"packageId {request.PackageId}";
                            attachClientId = $"attachId {request.AttachmentId}";
                            break;
                        case RequestKind._030_добавление_ЭЦП_к_документу:
                            file = !request.MelviliaFileId.HasValue ? null : fileClients.FirstOrDefault(x => x.Id == request.MelviliaFileId.Value);
                            messageGuid = $"attachId {request.AttachmentId}";
                            // For 030 the real-id text spans two lines, with packageId and
                            // attachId separated by CRLF.
                            attachRealId = $"packageId: {request.PackageId}\r\nattachId: {request.AttachmentId}";
                            // attachCrControlCode is set only for 030, from the file's CountEDS,
                            // and it is 0 when the file is missing.
                            attachCrControlCode = file?.CountEDS ?? 0;
                            break;
                        case RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку:
                            messageGuid = $"packageId {request.PackageId}";
                            attachRealId = $"packageId {request.PackageId}";
                            break;
                        case RequestKind._430_подтверждение_получения_одного_пакета:
                            file = !request.MelviliaFileId.HasValue ? null : fileClients.FirstOrDefault(x => x.Id == request.MelviliaFileId.Value);
                            messageGuid = $"attachId {request.AttachmentId}";
                            attachRealId = $"attachId {request.AttachmentId}";
                            break;
                        case RequestKind._410_Получение_Вложения:
                            file = !request.MelviliaFileId.HasValue ? null : fileClients.FirstOrDefault(x => x.Id == request.MelviliaFileId.Value);
                            messageGuid = $"attachId {request.AttachmentId}";
                            attachRealId = $"attachId {request.AttachmentId}";
                            break;
                        case RequestKind._300_запрос_списка_пакетов:
                            messageGuid = $"packageId {request.PackageId}";
                            attachRealId = $"packageId {request.PackageId}";
                            break;
                        case RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу:
                            messageGuid = $"packageId {request.PackageId}";
                            attachRealId = $"packageId {request.PackageId}";
                            break;
                        case RequestKind._080_получение_неотправленного_на_обработку_пакета:
                            messageGuid = $"packageId {request.PackageId}";
                            attachRealId = $"packageId {request.PackageId}";
                            break;
                    }                    

                    // Null file fields and a null ErrorText become empty strings, so the view
                    // model never receives null for them.
                    var requestSending = new RequestOutSending(request.Id, request.IsError,
                    request.RequestType, request.RequestDate, file?.Name ?? "" , file?.AttachName ?? "",
                    attachCrControlCode, request.ResponseCode, request.ErrorText ?? "",
                    messageGuid, attachRealId, attachClientId, string.Empty, request.UserIdMelvilia, request.SenderId);
                    doc.Requests.Add(requestSending);
                }

                messagesSent.Add(doc);
            }
            return messagesSent;
        }

        /// <summary>
        /// Synchronous counterpart of SelectMessagesForOutSending with the same status and date
        /// filter, but messages whose Id is already in messagesId are skipped, so only messages new
        /// to the caller come back. Related rows are loaded per message through repository calls,
        /// instead of in batches.
        /// </summary>
        public static List<DocOutSending> SelectMessagesForOutSendingToUpdate(List<int> messagesId, DateTime trackedDate)
        {
            List<DocOutSending> messagesSent = new List<DocOutSending>();
            using (var db = new MelviliaDatabaseContext())
            {
                // Loads full rows without tracking. The messagesId exclusion is applied in memory
                // afterward, not in the query.
                var tempMessage = db.Out_Messages.AsNoTracking().Where(x => x.Status != OutMessageStatus.ДокумУспешнОтправл && x.DateSent >= trackedDate).ToList();
                foreach (var message in tempMessage)
                {
                    if (!messagesId.Contains(message.Id))
                    {
                        var doc = new DocOutSending(message.Id, message.Rc_Isn, message.Rc_Kind, message.Regnum, message.Docdate, message.Contents, message.DateSent,
                            message.Status, message.StatusDate, message.SentProgressValue, message.SentProgressTotal, message.ErrorCode,
                            message.ErrorText, message.UserIdMELVILIA, message.Message_Type, message.Hidden, message.IsOais);


                        var mAdresse = Out_Addressee_Repository.Select(message.Id, null);
                        foreach (var address in mAdresse)
                        {
                            doc.Addresses.Add(new AddressOutSending(address.Name, address.Smdo_Code, address.IdAbonent, address.Delo_Status));
                        }

                        var mFiles = Out_File_Repository.SelectFilesByMessageId(message.Id);
                        foreach (var file in mFiles)
                        {
                            doc.Files.Add(new FileOutSending(file.Name, file.AttachName, file.Size, (byte)file.CountEDS));
                        }

                        // The requests are read for the SourceFolder.Исходящие folder and this
                        // message id.
                        var mRequests = UserRequestRepository.GetByMessageId2(SourceFolder.Исходящие, message.Id).ToList();
                        foreach (var request in mRequests)
                        {
                            // Here file is the Out_File entity returned by SelectFileById, while
                            // the async version uses the preloaded Out_File_DTO objects.
                            Out_File file = null;
                            var messageGuid = string.Empty;
                            var attachRealId = string.Empty;
                            var attachClientId = string.Empty;
                            int attachCrControlCode = 0;
                            string packageId = string.Empty;

                            var requestType = request.RequestType;
                            switch (requestType)
                            {
                                case RequestKind._010_создание_заявки_на_отправку_документа:

                                    messageGuid = $"msg_id {request.MessageGuid}";
                                    attachRealId = $"msg_id {request.MessageGuid}";
                                    attachClientId = $"packageId {request.PackageId}";
                                    break;
                                case RequestKind._020_добавление_файла_к_документу:
                                    // Passes -1 when the request has no file id. If the lookup
                                    // returns null, the name and attach fields end up empty.
                                    file = Out_File_Repository.SelectFileById(db, request.MelviliaFileId.HasValue ? request.MelviliaFileId.Value : -1);
                                    messageGuid = $"packageId {request.PackageId}";
                                    attachRealId = $"packageId {request.PackageId}";
                                    attachClientId = $"attachId {request.AttachmentId}";
                                    break;
                                case RequestKind._030_добавление_ЭЦП_к_документу:
                                    file = Out_File_Repository.SelectFileById(db, request.MelviliaFileId.HasValue ? request.MelviliaFileId.Value : -1);
                                    messageGuid = $"attachId {request.AttachmentId}";
                                    // Gives the same two-line real-id text and CountEDS control
                                    // code for 030 as the async version.
                                    attachRealId = $"packageId: {request.PackageId}\r\nattachId: {request.AttachmentId}";
                                    attachCrControlCode = file?.CountEDS ?? 0;
                                    break;
                                case RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку:
                                    messageGuid = $"packageId {request.PackageId}";
                                    attachRealId = $"packageId {request.PackageId}";
                                    break;
                                case RequestKind._430_подтверждение_получения_одного_пакета:
                                    file = Out_File_Repository.SelectFileById(db, request.MelviliaFileId.HasValue ? request.MelviliaFileId.Value : -1);
                                    messageGuid = $"attachId {request.AttachmentId}";
                                    attachRealId = $"attachId {request.AttachmentId}";
                                    break;
                                case RequestKind._410_Получение_Вложения:
                                    file = Out_File_Repository.SelectFileById(db, request.MelviliaFileId.HasValue ? request.MelviliaFileId.Value : -1);
                                    messageGuid = $"attachId {request.AttachmentId}";
                                    attachRealId = $"attachId {request.AttachmentId}";
                                    break;
                                case RequestKind._300_запрос_списка_пакетов:
                                    messageGuid = $"packageId {request.PackageId}";
                                    attachRealId = $"packageId {request.PackageId}";
                                    break;
                                case RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу:
                                    messageGuid = $"packageId {request.PackageId}";
                                    attachRealId = $"packageId {request.PackageId}";
                                    break;
                                case RequestKind._080_получение_неотправленного_на_обработку_пакета:
                                    messageGuid = $"packageId {request.PackageId}";
                                    attachRealId = $"packageId {request.PackageId}";
                                    break;
                            }

                            // Builds each request the same way as SelectMessagesForOutSending, so
                            // both methods show a given request with identical fields.
                            var requestSending = new RequestOutSending(request.Id, request.IsError,
                            request.RequestType, request.RequestDate, file?.Name ?? "", file?.AttachName ?? "",
                            attachCrControlCode, request.ResponseCode, request.ErrorText ?? "",
                            messageGuid, attachRealId, attachClientId, string.Empty, request.UserIdMelvilia, request.SenderId);
                            doc.Requests.Add(requestSending);
                        }
                        messagesSent.Add(doc);
                    }
                }
            }
            return messagesSent;
        }

        /// <summary>
        /// Returns the rows in status ДокумУспешнОтправл with DateSent on or after trackedDate,
        /// which are exactly the status rows SelectMessagesForOutSending leaves out. They are
        /// loaded without tracking on the caller's context.
        /// </summary>
        public static async Task<Out_Message[]> SelectMessages_AllSentAsync(MelviliaDatabaseContext db, DateTime trackedDate)
        {
            var result = await db.Out_Messages.AsNoTracking().Where(x => x.Status == OutMessageStatus.ДокумУспешнОтправл && x.DateSent >= trackedDate).ToArrayAsync();
            // With no matching rows the result is an empty array, not null.
            return result ?? new Out_Message[0];           
        }
    }
}
