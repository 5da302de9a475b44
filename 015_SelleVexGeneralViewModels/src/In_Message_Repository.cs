/*
 * Stores and updates incoming message records in the database. Each method opens its own context,
 * except the list selects and one SelectById overload, which use the caller's context. Insert
 * saves the message and its JSON in one transaction and the file rows in a second. It then saves
 * each file's contents in its own transaction on a separate context, and finally links user
 * requests to the new file Ids. The other methods move a record between delivery, refusal,
 * registration and hidden states. The static out_of_mem flag is reset at the start of every
 * Insert, so callers must read it after Insert returns.
 */
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.GeneralViewModels
{
    public static class In_Message_Repository
    {
        /// <summary>
        /// Set to true only when saving file contents in Insert runs out of memory. Insert still
        /// returns normally in that case, so this flag is the only signal of it.
        /// </summary>
        public static bool out_of_mem { set; get; }
        /// <summary>
        /// Returns the database Id of the new message. The file rows in fileList get their Ids and
        /// their link to the message as a side effect, and later steps depend on those Ids.
        /// </summary>
        public static int Insert(In_Message inMessage, List<In_File> fileList, string jsonContent)
        {
            int response = -1;
            out_of_mem = false;

            MemoriLog.LogMemState("Вставка файлов для документа " + inMessage.Reg_Number, true);          

            //вставка документа
            using (var db = new MelviliaDatabaseContext())
            {
                using (var tran = db.Database.BeginTransaction())
                {
                    try
                    {
                        // The current user is stamped on the message before the first save, so it
                        // is written in the same insert.
                        inMessage.UserIdMELVILIA = SharedSettings.Current.UserId;

                        db.In_Messages.Add(inMessage);
                        // This save must come before the message Id is read, because the JSON row
                        // references that generated key.
                        db.SaveChanges();

                        response = inMessage.Id; 
                        var messageJson = new In_Message_Json 
                        { 
                            InMessageId = response,
                            Content = jsonContent
                        };
                        db.In_Messages_Jsons.Add(messageJson);

                        db.SaveChanges();

                        // The message and its JSON commit together, so a failure in either leaves
                        // neither in the database.
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        TraceLogger.Instance.Write(ex, "Insert");
                        TraceLogger.Instance.Write("Ошибка при сохранении входящего документа: " + ex.Message, "Insert");
                        // Rethrowing stops Insert here, so no file rows are written for a message
                        // that was not saved.
                        throw;
                    }
                }

              
                // The message is already committed at this point, so a failure in this transaction
                // rolls back only the file rows and leaves the message without files.
                using (var tran = db.Database.BeginTransaction())
                {
                    try
                    {
                        var dbDoc = db.In_Messages.FirstOrDefault(x => x.Id == response);
                        foreach (var inFile in fileList)
                        {
                            inFile.InMessage = dbDoc;
                            db.In_Files.Add(inFile);
                            // Saving after each Add gives every file its Id before the loop goes
                            // on, and the content and user-request steps below look files up by
                            // that Id.
                            db.SaveChanges();
                            ReceiverLogger.Instance.Write($"InsertAsync: Добавление файла [{inFile.AttachName}] [{inFile.RealName}] [{inFile.Size} байт]...");
                        }
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        TraceLogger.Instance.Write("Ошибка при сохранении файлов в БД ИПО:");
                        TraceLogger.Instance.Write(ex, "Insert");
                        // The warning is shown and the exception is rethrown, so contents are not
                        // saved and user requests are not linked.
                        EdMessageBox.ShowWarning("Ошибка при сохранении файлов в БД ИПО. " + ex.Message, "Внимание");
                        throw;
                    }
                }
            }

            //сохранение файлов в базу данных
            using (var db2 = new MelviliaDatabaseContext())
            {
                // The contents are written on a fresh context with a 600-second command timeout,
                // separate from the context that created the rows.
                db2.Database.CommandTimeout = 600;
                try
                {
                    // Each content write commits on its own, so a failure on a later file keeps
                    // the contents of earlier files already saved.
                    foreach (var inFileSource in fileList)
                    {
                        using (var tran = db2.Database.BeginTransaction())
                        {
                            try
                            {
                                // The row is reloaded by the Id assigned in the second
                                // transaction, because this context does not track the objects in
                                // fileList.
                                var inFile = db2.In_Files.FirstOrDefault(x => x.Id == inFileSource.Id);
                                
                                // The last argument is false for the main file and true for the
                                // PDF copy below. Everything else passed is the same.
                                Bigger.SaveFileInDb(db2, inFile, inFileSource.LocalPath, false);

                                tran.Commit();
                                ReceiverLogger.Instance.Write("InsertAsync: Добавление содержимого файла " + inFile.AttachName + " - OK");
                            }
                            catch (OutOfMemoryException mem)
                            {
                                tran.Rollback();
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw;
                            }
                        }


                        // A PDF copy is stored only when the file has a non-blank LocalPdfPath.
                        // Files without one get just their main content.
                        if (!string.IsNullOrWhiteSpace(inFileSource.LocalPdfPath))
                        {
                            using (var tran = db2.Database.BeginTransaction())
                            {
                                try
                                {
                                    var inFile = db2.In_Files.FirstOrDefault(x => x.Id == inFileSource.Id);
                                   Bigger.SaveFileInDb(db2, inFile, inFileSource.LocalPdfPath, true);

                                    tran.Commit();
                                    ReceiverLogger.Instance.Write("InsertAsync: Добавление содержимого файла " + inFile.AttachName + " - OK");
                                }
                                catch (OutOfMemoryException mem)
                                {
                                    tran.Rollback();
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
                catch (OutOfMemoryException mem)
                {
                    TraceLogger.Instance.Write("`Ошибка при сохранении файлов в БД ИПО:");
                    TraceLogger.Instance.Write(mem, "Insert");
                    EdMessageBox.ShowWarning("Ошибка при сохранении файлов в БД ИПО при разборе вх. документа № " + inMessage.Reg_Number +
                        " от " + inMessage.Regdate?.ToShortDateString() + ": " +
                        "Выдано исключение типа \"System.OutOfMemoryException\". Приложение будет закрыто.", "Внимание");
                    out_of_mem = true;
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.Write("Ошибка при сохранении файлов в БД ИПО:");
                    TraceLogger.Instance.Write(ex, "Insert");
                    EdMessageBox.ShowWarning("Ошибка при сохранении файлов в БД ИПО. " + ex.Message, "Внимание");
                }
            }

            using (var db = new MelviliaDatabaseContext())
            {
                // Each file with a matching ServiceId links its Id into the first matching user
                // request. If two files share one ServiceId, the later file's Id replaces the
                // earlier one on the same tracked request.
                foreach(var file in fileList)
                {
                    var userRequest = db.UserRequests.FirstOrDefault(x => x.ServiceId == file.ServiceId);
                    if (userRequest != null)
                        userRequest.MelviliaFileId = file.Id;
                }
                // A single save writes every link, and it runs even when saving file contents
                // failed earlier.
                db.SaveChanges();
            }

            return response;
        }
        #region Select
        /// <summary>
        /// Selects visible messages in the delivered-confirmed, the other confirmed (02), the
        /// refused-delivery and the refused-registration statuses, with their Files loaded eagerly.
        /// </summary>
        public static async Task<In_Message[]> Select_ForNonReg_ListAsync(MelviliaDatabaseContext db)
        {
            var response = new In_Message[0];
            response = await (from msg in db.In_Messages.Include("Files")
                              where (msg.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed
                              || msg.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв
                              || msg.Status == IncomingDocumentStatus._30_RefusedDelivery
                              || msg.Status == IncomingDocumentStatus._40_RefusedRegistration)
                              && msg.Hidden != HiddenLevelKind.Скрытый
                              select msg).ToArrayAsync();
            TraceLogger.Instance.Write($"Отобрано входящих документов для обновления папок (не зарегистрированных): {response.Length}");
            return response;
        }
        public static async Task<In_Message[]> Select_ToRegOais_ListAsync(MelviliaDatabaseContext db, DateTime trackedDate)
        {
            var response = new In_Message[0];
            // A message qualifies if it was created on or after trackedDate in any status, or if
            // it is confirmed. The parentheses make the hidden filter apply to both cases.
            response = await (from msg in db.In_Messages.Include("Files")
                where (msg.CREATE_DATE >= trackedDate
                        || msg.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed
                        || msg.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв)
                && msg.Hidden != HiddenLevelKind.Скрытый
                select msg).ToArrayAsync();
            TraceLogger.Instance.Write($"Отобрано входящих документов для обновления папок (оаис): {response.Length}");
            return response;
        }
        public static List<In_Message> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo)
        {
            // Both bounds are inclusive and compare full date-time values. A dateTo with a zero
            // time part therefore excludes messages received later on that same day.
            var response = db.In_Messages.Where(x => x.ReceiveDate >= dateFrom && x.ReceiveDate <= dateTo).ToList();
            return response;
        }
      #endregion

        /// <summary>
        /// When failed is true, a message in 01 moves to 02. Otherwise a message in 10 moves to 20.
        /// Only a message currently in the expected starting status is changed, so a repeated call
        /// finds nothing and does nothing.
        /// </summary>
        public static void UpdateConfirmedDelivery(string packageId, string messageId, bool failed)
        {
            if(failed)
            {
                using (var db = new MelviliaDatabaseContext())
                {
                    var doc = db.In_Messages.Where(x => x.PackageId.Equals(packageId, StringComparison.OrdinalIgnoreCase)
                    && x.MessageGuid == messageId 
                    && x.Status == IncomingDocumentStatus._01_Сб_Дост_НеПодтв ).OrderByDescending(x => x.Id).FirstOrDefault();
                    if (doc != null)
                    {
                        doc.Status = IncomingDocumentStatus._02_Сб_Дост_Подтв;
                        db.SaveChanges();
                    }
                }
            }
            else
            {
                using (var db = new MelviliaDatabaseContext())
                {
                    var doc = db.In_Messages.Where(x => x.PackageId.Equals(packageId, StringComparison.OrdinalIgnoreCase)
                    && x.MessageGuid == messageId
                    && x.Status == IncomingDocumentStatus._10_DeliveredNotConfirmed).OrderByDescending(x => x.Id).FirstOrDefault();
                    if (doc != null)
                    {
                        doc.Status = IncomingDocumentStatus._20_DeliveredAndConfirmed;
                        db.SaveChanges();
                    }
                }
            }
           
      
        }
               
        /// <summary>
        /// Hides the record instead of deleting it, which removes it from both list selects above.
        /// A missing Id is ignored.
        /// </summary>
        public static void LogicalDeleteDocument(int id)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var doc = db.In_Messages.FirstOrDefault(x => x.Id == id);
                if (doc!=null)
                {
                    doc.Hidden = HiddenLevelKind.Скрытый;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Marks the message as refused for registration, recording the reason, the local time and
        /// the current user. A missing Id is ignored.
        /// </summary>
        public static void Update_Refusal(int messageId, string reason)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var doc = db.In_Messages.FirstOrDefault(x => x.Id == messageId);
                if (doc != null)
                {
                    doc.Status = IncomingDocumentStatus._40_RefusedRegistration;
                    doc.Refusal_Reason = reason;
                    doc.Refusal_Date = DateTime.Now;
                    doc.UserIdMELVILIA = SharedSettings.Current.UserId;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Sets whatever status is passed in and stamps the current user. A missing Id returns
        /// silently.
        /// </summary>
        public static void Update_Status(int id, IncomingDocumentStatus status)
        {
            TraceLogger.Instance.Write("Обновление статуса документа на 'зарегистрирован' (ипо)...");
            using (var db = new MelviliaDatabaseContext())
            {
                var doc = db.In_Messages.FirstOrDefault(x => x.Id == id);
                if (doc == null) return;
                doc.UserIdMELVILIA = SharedSettings.Current.UserId;
                doc.Status = status;
                db.SaveChanges();
            }
        }
        public static void Update_RepeatStatus(int id, RepeatTypeKind repeatType)
        {
            TraceLogger.Instance.Write($"Обновление типа повторной обработки пакета Id: {id} на '{repeatType}'.");
            using (var db = new MelviliaDatabaseContext())
            {
                var doc = db.In_Messages.FirstOrDefault(x => x.Id == id);
                if (doc != null)
                {
                    doc.RepeatType = repeatType;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Unlike the update methods, this throws when no record has the given Id, instead of
        /// returning a default.
        /// </summary>
        public static IncomingDocumentStatus GetStatus(int id)
        {
            using(var db = new MelviliaDatabaseContext())
            {
                var statuses = db.In_Messages.Where(e => e.Id == id).Select(e => e.Status).ToArray();
                if (statuses.Length == 0) throw new Exception("Документ не найден в БД ИПО");
                return statuses[0];
            }
        }

        /// <summary>
        /// Reports a repeat arrival only when a record with the same message guid and sender
        /// already exists in a status past unconfirmed delivery. Records still in 01 or 10 count as
        /// a first arrival.
        /// </summary>
        public static RepeatTypeKind CheckExistance(string msgId, string senderId)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var existAlready = db.In_Messages.Any(x => x.MessageGuid.Equals(msgId, StringComparison.OrdinalIgnoreCase) &&
                                                                       x.SENDER_ID.Equals(senderId,StringComparison.OrdinalIgnoreCase) &&
                                                                       (x.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв ||
                                                                       x.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed ||
                                                                       x.Status == IncomingDocumentStatus._30_RefusedDelivery ||
                                                                       x.Status == IncomingDocumentStatus._40_RefusedRegistration ||
                                                                       x.Status == IncomingDocumentStatus._50_Registered));

                return existAlready ? RepeatTypeKind.Поступил_повторно : RepeatTypeKind.Поступил_впервые;
            }
        }

        public static string SelectPackageIdByMsgGuid(string guid)
        {
            string response = null;
            using (var db = new MelviliaDatabaseContext())
            {
                // Returns null when no message has this guid. With several matches, no ordering is
                // applied, so which PackageId comes back is not fixed.
                response = db.In_Messages.Where(x => x.MessageGuid == guid).Select(x => x.PackageId).FirstOrDefault();
            }
            return response;
        }
        /// <summary>
        /// The result is not tracked, so changes made to it are not saved by a later SaveChanges on
        /// db.
        /// </summary>
        public static In_Message SelectById(MelviliaDatabaseContext db, int Id)
        {
            var response = db.In_Messages.AsNoTracking().FirstOrDefault(x => x.Id == Id);
            return response;
        }
        /// <summary>
        /// Uses its own context, which is disposed before return. The result is detached, or null
        /// when no record matches.
        /// </summary>
        public static In_Message SelectById(int Id)
        {
            In_Message inMessage;

            using (var db = new MelviliaDatabaseContext())
            {
                inMessage = db.In_Messages.AsNoTracking().FirstOrDefault(x => x.Id == Id);
            }

            return inMessage;
        }
    }
}
