/*
 * Removes old records from the transport database, either as a whole task or one item at a time.
 * FindPacketsForTaskAsync collects outgoing messages, incoming messages and failed incoming
 * receipts created before a cutoff, and stores that cutoff in _deleteUntilDate.
 * ClearDataByTaskAsync takes that list and uses Checkin rows to keep other users from running a
 * cleanup at the same time. It records a DataCleaning row, then passes each item to
 * RemoveItemAsync, which opens its own context and transaction and sends the item to the
 * Delete*Async helper for its table. Last, it deletes request rows older than the earliest
 * remaining message and updates the DataCleaning row. FindPacketsForTaskAsync should run first on
 * the same instance, since ClearDataByTaskAsync logs and records _deleteUntilDate.
 */
using LinqKit;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using GarbeVio;
using System.Data;
using SelleVex;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.UI.MessageBox;
using SelleVex.Parameters;
using SelleVex.Enumerates;

namespace SELLEVEX
{
    internal sealed class Cleaner
    {
        #region Поля, конструкторы

        /// <summary>
        /// Used only as the prefix of every log line written by this class.
        /// </summary>
        private readonly ClearMode _cm;
        /// <summary>
        /// Set by FindPacketsForTaskAsync and read later by ClearDataByTaskAsync for logging and
        /// for the DataCleaning row. Until the find method has run on this instance it holds
        /// default(DateTime).
        /// </summary>
        private DateTime _deleteUntilDate;

        internal Cleaner(ClearMode cm)
        {
            _cm = cm;
        }

        #endregion Поля, конструкторы


        #region Разные функции
        /// <summary>
        /// Соостав пакетов для удаления (созданных ранее deleteUntilDate; по умолчанию - по сроку хранения из настроек)
        /// </summary>
        public async Task<List<PackageToDeleteVM>> FindPacketsForTaskAsync(DateTime? deleteUntilDate = null)
        {
            List<PackageToDeleteVM> results = new List<PackageToDeleteVM>();
            // One month is added to the configured retention. For example, a setting of 3 gives 4,
            // so the default cutoff is four months before today.
            var _last_months_for_store = SharedSettings.Current.AutoDelete_LastMonfs + 1;
            // An explicit argument replaces the computed cutoff. DateTime.Today is at midnight, so
            // the default cutoff starts a day.
            _deleteUntilDate = deleteUntilDate ?? DateTime.Today.AddMonths(-1 * _last_months_for_store);

            // One context serves all three queries. Each query projects only the columns needed to
            // build PackageToDeleteVM, instead of loading whole entities.
            using (var db = new MelviliaDatabaseContext())
            {
                // Исх.
                var res = await db.Out_Messages.Where(x => x.CREATE_DATE < _deleteUntilDate.Date && x.Status != OutMessageStatus.ИдетОтправДокум)
                    .Select(x => new
                    {
                        Id = x.Id,
                        CREATE_DATE = x.CREATE_DATE,
                        Regnum = x.Regnum,
                        Docdate = x.Docdate,
                        PackageId = x.PackageId,
                        Message_Guid = x.Message_Guid,
                        Hidden = x.Hidden
                    }
                    ).ToArrayAsync();

                // These are outgoing messages created before the cutoff date, except those still
                // in status ИдетОтправДокум.
                foreach (var r in res)
                {
                    string name = $"исх. док. №{r.Regnum} от {r.Docdate.ToShortDateString()}";
                    // The SQL comparison on CREATE_DATE excludes rows where it is NULL, so .Value
                    // has a value here. The boolean Hidden column maps to Удалён when true and to
                    // Видимый when false.
                    PackageToDeleteVM toDelNode = new PackageToDeleteVM(TableKind.out_message, r.Id, r.CREATE_DATE.Value, name, r.PackageId, r.Regnum, r.Docdate, r.Message_Guid, null, r.Hidden ? HiddenLevelKind.Удалён : HiddenLevelKind.Видимый);
                    results.Add(toDelNode);
                }

                // Вх.
                var in_q = await db.In_Messages.Where(x => x.CREATE_DATE < _deleteUntilDate && x.Status != IncomingDocumentStatus._20_DeliveredAndConfirmed ||
                                                           x.CREATE_DATE < _deleteUntilDate && x.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed && (x.Hidden == HiddenLevelKind.Удалён || x.Hidden == HiddenLevelKind.Скрытый))
                              .Select(x => new
                              {
                                  Id = x.Id,
                                  CREATE_DATE = x.CREATE_DATE,
                                  Reg_Number = x.Reg_Number,
                                  Regdate = x.Regdate,
                                  PackageId = x.PackageId,
                                  MessageGuid = x.MessageGuid,
                                  SENDER_ID = x.SENDER_ID,
                                  Hidden = x.Hidden
                              }
                    ).ToArrayAsync();

                // An incoming message qualifies by age alone unless its status is
                // _20_DeliveredAndConfirmed. A delivered-and-confirmed message qualifies only when
                // its hidden level is Удалён or Скрытый. So an old confirmed message that is still
                // Видимый is kept.
                foreach (var r in in_q)
                {
                    // Regdate can be null, and then the date part of the name is empty.
                    string name = $"вх. док. №{r.Reg_Number} от {r.Regdate?.ToShortDateString()}";
                    // Incoming messages already store a HiddenLevelKind, so Hidden is passed on
                    // unchanged.
                    PackageToDeleteVM toDelNode = new PackageToDeleteVM(TableKind.in_message, r.Id, r.CREATE_DATE.Value, name, r.PackageId, r.Reg_Number, r.Regdate, r.MessageGuid, r.SENDER_ID, r.Hidden);
                    results.Add(toDelNode);
                }

                // Вх.сбойные квитанции
                var in_receipt_q = await db.In_Receipts.Where(x => x.CREATE_DATE < _deleteUntilDate && x.IsFailed)
                              .Select(x => new
                              {
                                  Id = x.Id,
                                  CREATE_DATE = x.CREATE_DATE,
                                  PackageId = x.PackageId,
                                  SENDER_ID = x.SENDER_ID
                              }
                    ).ToArrayAsync();

                // Only receipts flagged IsFailed are collected. They have no registration number,
                // date or guid, so empty values are passed and they are marked visible.
                foreach (var r in in_receipt_q)
                {
                    string name = $"вх. сб. квит. {r.PackageId}";
                    PackageToDeleteVM toDelNode = new PackageToDeleteVM(TableKind.in_receipt_failed, r.Id, r.CREATE_DATE.Value, name, r.PackageId, String.Empty, null, string.Empty, r.SENDER_ID, HiddenLevelKind.Видимый);
                    results.Add(toDelNode);
                }
            } //db

            // Logs the total across all three tables and the cutoff actually used.
            DataCleaningLogger.Instance.Write($"{_cm}: Найдено пакетов для удаления: {results.Count} [чистка до {_deleteUntilDate.Date}]", callerMemberName: "FindPacketsForTaskAsync");

            return results;
        }

        /// <summary>
        /// Удалить записи из таблицы Checkin для задачи удаления
        /// </summary>
        public async Task RemoveCheckinAsync()
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // Looks up only this user's cleanup checkin. Only the first match is removed, so
                // one call clears one row.
                var checkin = await db.Checkins.Where(x => (int)x.OperationType == (int)CheckinOperationType._50_чистка_БД && x.UserId == SharedSettings.Current.UserId).FirstOrDefaultAsync();
                if (checkin != null)
                {
                    db.Checkins.Remove(checkin);
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Наличие в базе записи
        /// </summary>
        public async Task<bool> IsCheckExistsAsync()
        {
            // Returns true only when a different user holds a cleanup checkin. This user's own row
            // is ignored, which is why ClearDataByTaskAsync removes it before asking.
            using (var db = new MelviliaDatabaseContext())
            {
                //был тот же кто делает задачу, или нет?
                bool isExists = await db.Checkins.Where(x => (int)x.OperationType == (int)CheckinOperationType._50_чистка_БД && x.UserId != SharedSettings.Current.UserId).AnyAsync();
                if (isExists)
                {
                    //уже кем-то выполняется, это нормально
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Добавить запись в таблицу Checkin для задачи удаления
        /// </summary>
        public async Task<bool> AddCheckinAsync()
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // The row marks a database-wide cleanup, so it has no target: A_NULL type and id
                // 0.
                Checkin checkin = new Checkin
                {
                    OperationDate = DateTime.Now,
                    OperationType = CheckinOperationType._50_чистка_БД,
                    TargetType = CheckinTargetType.A_NULL,
                    TargetTypeID = 0,
                    UserId = SharedSettings.Current.UserId
                };
                db.Checkins.Add(checkin);
                await db.SaveChangesAsync();
                // Returns true whenever the save completes; a failed save surfaces as an
                // exception, not as false.
                return true;
            }
        }

        /// <summary>
        /// Добавить в таблицу информацию о начале чистки новой записи
        /// </summary>
        /// <returns>Идентификатор в базе данных т.к. будем ее обновлять!</returns>
        public async Task<int> AddDataCleanItemAsync(DateTime dt1, DateTime dt2, DBCleaningType delMode)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // The row starts with zero packages, no FinishCleaning and IsError false.
                // UpdateDCAsync fills these in after the run.
                var dc = new DataCleaning()
                {
                    UserId = SharedSettings.Current.UserId,
                    UserLogin = SelleVex.Delo.Hatiko.CurrentProvider.ActiveUser.Login,
                    Host = System.Environment.MachineName,
                    StartDate = dt1,
                    FinishDate = dt2,
                    TypeCleaning = delMode,
                    NumberOfPackages = 0,
                    StartCleaning = DateTime.Now,
                    FinishCleaning = null,
                    IsError = false
                };
                db.DataCleanings.Add(dc);
                await db.SaveChangesAsync();
                // The database assigns Id during SaveChangesAsync, and the caller keeps it to
                // update this same row later.
                return dc.Id;
            }
        }

        /// <summary>
        /// Очистка данных транспортной БД
        /// </summary>
        /// <returns></returns>
        public async Task ClearDataByTaskAsync(List<PackageToDeleteVM> items, CancellationToken token)
        {
            // First clears any cleanup checkin this user already holds, so that only other users'
            // checkins can block the run.
            await RemoveCheckinAsync();
            bool isCheckExists = await IsCheckExistsAsync();
            // When another user is cleaning, the method returns before any deletion and before a
            // DataCleaning row is written.
            if (isCheckExists)
            {
                DataCleaningLogger.Instance.Write($"{_cm}: Удаление уже выполняется другим пользователем.", callerMemberName: nameof(ClearDataByTaskAsync));
                return;
            }

            //отметим что задача выполняется
            var checkinAdded = await AddCheckinAsync();
            if (!checkinAdded) return;
            // The earliest creation date among the items is used only for the log. With an empty
            // list it is null and prints as empty.
            var startDate = items.OrderBy(x => x.CreateDate).FirstOrDefault()?.CreateDate;

            DataCleaningLogger.Instance.Write("===========================================================", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: ИПО [режим: Автомат] [{Constants.SOFTWARE_VERSION_FULL}]", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: БД СЭД: {SharedSettings.Current.SedDatabaseServer}/{SharedSettings.Current.SedDatabaseOwner} (логин {SharedSettings.Current.SedDatabaseLogin})", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: БД ИПО: {SharedSettings.Current.MelviliaDatabaseServer}/{SharedSettings.Current.MelviliaDatabaseName}", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Пользователь ИПО: порядковый номер {SharedSettings.Current.UserId}, {System.Environment.MachineName}", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Параметры удаления:", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Начальная дата: {startDate?.ToShortDateString()}", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Конечная дата: {_deleteUntilDate.ToShortDateString()}", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Тип удаления: Удалить все данные за выбранный период", callerMemberName: nameof(ClearDataByTaskAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Пакетов для удаления: {items.Count}", callerMemberName: nameof(ClearDataByTaskAsync));

            // The cutoff is recorded as both the start and the finish date of the cleaned range.
            int dataCleaningItemId = await AddDataCleanItemAsync(_deleteUntilDate, _deleteUntilDate, DBCleaningType.AllData);

            var deletedCount = 0;
            var errors = 0;
            var cnt = items.Count;
            // The loop stops at the first of three events: cancellation, an item that fails, or an
            // exception. Later items are not tried, so errors is never more than 1.
            for (int i = 0; i < cnt; i++)
            {
                try
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    var packToDel = items[i];
                    DataCleaningLogger.Instance.Write($"{_cm}: Удаление документа {i + 1} из {cnt}...", callerMemberName: nameof(ClearDataByTaskAsync));
                    // Passing manual as false suppresses the message dialog. Each item is
                    // committed or rolled back on its own, so items already removed stay removed
                    // if a later one fails.
                    var success = await RemoveItemAsync(packToDel, DBCleaningType.AllData, false);
                    if (!success)
                    {
                        errors++;
                        break;
                    }
                    else deletedCount++;
                }
                catch (Exception ex)
                {
                    // The message gives the number of items deleted before the error, then the
                    // loop ends.
                    string msg = $"{_cm}: Ошибка при очистке: {ex.Message}.\r\n\r\nУспешно удалось очистить до возникновения ошибки: {deletedCount}.";
                    DataCleaningLogger.Instance.Write(msg, callerMemberName: nameof(ClearDataByTaskAsync));
                    break;
                }
            }  //for

            // Runs after the loop however it ended, including cancellation. It logs its own errors
            // and does not throw them.
            await DeleteRequestsV3Async();

            // For example, 10 items all removed gives "Всего 10, Удалено 10"; after any failed
            // item this message is skipped.
            if (errors == 0)
            {
                DataCleaningLogger.Instance.Write($"{_cm}: Очистка данных в БД ИПО завершена успешно. Всего пакетов для удаления {cnt}. Удалено пакетов {deletedCount}.", callerMemberName: nameof(ClearDataByTaskAsync));
            }

            //снимем с задачи отметку
            await RemoveCheckinAsync();

            //обновим инф о чистке
            await UpdateDCAsync(dataCleaningItemId, errors > 0, items, deletedCount, false);
        }

        /// <summary>
        /// Обновить запись в таблице DataCleaning для отметки об окончании чистки
        /// </summary>
        public async Task UpdateDCAsync(int dcId, bool isError, List<PackageToDeleteVM> items, int deletedCnt, bool stoppedByUser)
        {
            // Nothing changes if no row has that id.
            using (var db = new MelviliaDatabaseContext())
            {
                var dc = await db.DataCleanings.Where(x => x.Id == dcId).FirstOrDefaultAsync();
                if (dc != null)
                {
                    // The total found and the number actually deleted are stored separately. For
                    // example, 10 found with a failure on the 4th gives 10 and 3.
                    dc.NumberOfPackages = items.Count;
                    dc.FinishCleaning = DateTime.Now;
                    dc.IsError = isError;
                    dc.NumberOfDelPackages = deletedCnt;
                    dc.IsStopDelete = stoppedByUser;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Удаление любых данных по элементу
        /// </summary>
        /// <param name="packToDel"></param>
        /// <param name="delMode"></param>
        /// <param name="manual"></param>
        public async Task<bool> RemoveItemAsync(PackageToDeleteVM packToDel, DBCleaningType delMode, bool manual)
        {
            // Stays true unless a helper throws; the catch block below sets it to false.
            var result = true;
            using (var db = new MelviliaDatabaseContext())
            {
                // Raises the command timeout to 600 seconds for this context, since one item can
                // touch many rows.
                db.Database.CommandTimeout = 600;

                // Every SaveChanges and raw SQL statement the helpers run goes through this
                // context inside this transaction. A rollback therefore undoes all of them for the
                // item.
                using (var tr = db.Database.BeginTransaction())
                {
                    try
                    {
                        // OnlyFiles acts only on incoming messages. Any other table kind commits
                        // with nothing done and returns true.
                        if (delMode == DBCleaningType.OnlyFiles)
                        {
                            //тут только файлы, иначе бы БД сильно распухла ...
                            if (packToDel.Table == TableKind.in_message)
                            {
                                DateTime? dt = null;
                                if (packToDel.RegDate != null) dt = packToDel.RegDate.Value;
                                DataCleaningLogger.Instance.Write($"{_cm}: Вх. документ № {packToDel.RegNumber} от {dt?.ToShortDateString()}, packageId: {packToDel.PackageId}, отправитель {packToDel.SenderOrg}", callerMemberName: nameof(RemoveItemAsync));
                                await DeleteFilesOnlyAsync(db, packToDel);
                            }
                        }
                        else
                        {
                            // Each table kind sends the item to one helper; Table has a single
                            // value, so only one branch runs.
                            if (packToDel.Table == TableKind.out_message)
                            {
                                await DeleteOutsAsync(db, packToDel);
                            }
                            if (packToDel.Table == TableKind.in_message)
                            {
                                await DeleteInsAsync(db, packToDel);
                            }
                            if (packToDel.Table == TableKind.in_receipt_failed) // Вх.сбойные квитанции
                            {
                                await DeleteInFailedReceiptsAsync(db, packToDel);
                            }
                        }

                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from a helper lands here: the item's changes are undone,
                        // false is returned, and the root message is logged. A dialog is shown
                        // only in manual mode.
                        result = false;
                        tr.Rollback();

                        if (manual) DialogFactory.ShowMessage("Очистка данных завершена с ошибкой:\r\n" + ex.GetRootMessage());
                        DataCleaningLogger.Instance.Write($"{_cm}: Очистка данных завершена с ошибкой:\r\n{ex.GetRootMessage()}", callerMemberName: nameof(RemoveItemAsync));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Удаление запросов long polling
        /// </summary>
        public async Task DeleteRequestsV3Async()
        {
            try
            {
                // Uses its own context with no explicit transaction, so these raw deletes take
                // effect as soon as they run.
                using (var db = new MelviliaDatabaseContext())
                {
                    db.Database.CommandTimeout = 600;
                    await DeletePackListsAsync(db);
                }
            }
            catch (Exception ex)
            {
                DataCleaningLogger.Instance.Write($"{_cm}: Очистка запросов завершена с ошибкой:\r\n{ex.GetRootMessage()}", callerMemberName: nameof(DeleteRequestsV3Async));
            }
        }

        /// <summary>
        /// Удалить файлы выбранного документа
        /// </summary>
        /// <param name="packToDel"></param>
        public async Task DeleteFilesOnlyAsync(MelviliaDatabaseContext db, PackageToDeleteVM packToDel)
        {
            // Passing false removes file contents but keeps the In_File rows. The tracked removals
            // are saved only when every file had stored data. The raw SQL updates inside
            // DeleteFilesForAsync have already run in the transaction either way.
            var sc = await DeleteFilesForAsync(db, packToDel, false);
            if (sc)
            {
                db.SaveChanges();
            }
            DataCleaningLogger.Instance.Write($"{_cm}: Удаление содержимого файлов завершено", callerMemberName: nameof(DeleteFilesOnlyAsync));
        }

        /// <summary>
        /// Удаление данных по исходящему документу
        /// </summary>
        /// <param name="item">исх. документ</param>
        public async Task DeleteOutsAsync(MelviliaDatabaseContext db, PackageToDeleteVM item)
        {
            // Prints RegDate?.Date, a full DateTime value, where the incoming branch prints a
            // short date.
            DataCleaningLogger.Instance.Write($"{_cm}: Исх. документ № {item.RegNumber} от {item.RegDate?.Date}, packageId: {item.PackageId}", callerMemberName: nameof(DeleteOutsAsync));

            //Удаляем сообщение вместе с ссылками
            db.Out_Messages.RemoveById(item.Id);
            // Each step is saved before the next, inside the caller's transaction.
            await db.SaveChangesAsync();

            //Удаляем ссылки на файлы исходящего сообщения
            var outFiles = await db.Out_Files.Include("Edses").Where(x => x.Message_Id == item.Id).ToArrayAsync();
            // Signature rows loaded through Edses are removed and saved before the file rows they
            // belong to.
            outFiles.ForEach(x => db.OutEdses.RemoveRange(x.Edses));
            await db.SaveChangesAsync();
            db.Out_Files.RemoveRange(outFiles);
            await db.SaveChangesAsync();

            //Удаляем адресата
            db.Out_Addressees.RemoveByCondition(x => x.Message_Id == item.Id);
            // Notices are matched by registration date and number, not by message id.
            await db.SaveChangesAsync();

            //Удаляем уведомления
            db.Notice_Mail.RemoveByCondition(x => x.Reg_Date == item.RegDate && x.Reg_Number == item.RegNumber);
            await db.SaveChangesAsync();

            //Удаляем запись о запросе
            var reqs1 = await db.UserRequests.Where(x => x.MelviliaDocumentId == item.Id && x.PackageId == item.PackageId && x.RequestTYPE < RequestKind._200_создание_пакета_с_квитанцией).ToArrayAsync();
            // Requests for this message and package with a type below _200 are collected. ClearUR
            // then removes their elements, their request and response data, and the requests
            // themselves.
            reqs1.ForEach(x => db.UserRequestsElements.RemoveRange(x.Elements));
            ClearUR(db, reqs1);
            await db.SaveChangesAsync();

            // Incoming receipts that point to this outgoing message. For each one, its 400 and 430
            // requests are removed first, and then the receipts are removed.
            var inRecs = await db.In_Receipts.Where(x => x.MESSAGE_ID == item.Id).ToArrayAsync();
            foreach (var inRec in inRecs)
            {
                var reqs2 = await db.UserRequests.Where(x => x.MelviliaDocumentId == inRec.Id && x.PackageId == inRec.PackageId && (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу || x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета)).ToArrayAsync();
                reqs2.ForEach(x => db.UserRequestsElements.RemoveRange(x.Elements));
                ClearUR(db, reqs2);
                await db.SaveChangesAsync();
            }

            db.In_Receipts.RemoveRange(inRecs);
            await db.SaveChangesAsync();
            DataCleaningLogger.Instance.Write($"{_cm}: Удаление данных документа завершено успешно.", callerMemberName: nameof(DeleteOutsAsync));
        }

        /// <summary>
        /// Удаление данных по входящему документу
        /// </summary>
        /// <param name="db"></param>
        /// <param name="item"></param>
        public async Task DeleteInsAsync(MelviliaDatabaseContext db, PackageToDeleteVM item)
        {
            DateTime? dt = null;
            // Copies the nullable registration date so the log can print an empty date when there
            // is none.
            if (item.RegDate != null) dt = item.RegDate.Value;
            DataCleaningLogger.Instance.Write($"{_cm}: Вх. документ № {item.RegNumber} от {dt?.ToShortDateString()}, packageId: {item.PackageId}, отправитель {item.SenderOrg}", callerMemberName: nameof(DeleteInsAsync));

            //Удаляем файлы
            await DeleteFilesForAsync(db, item, true);
            // Files go first, with removeInFile true, so the In_File rows are removed as well. The
            // boolean result is not checked, so missing file contents do not stop the rest.
            await db.SaveChangesAsync();

            //Удаляем сообщение вместе с ссылками
            db.In_Messages.RemoveById(item.Id);
            // The message row and each dependent table keyed by the message id are removed, saving
            // after each step.
            await db.SaveChangesAsync();

            //Удаляем quote зарегистрированных документов
            db.In_Messages_Registered.RemoveByCondition(x => x.Message_Id == item.Id);
            await db.SaveChangesAsync();

            //Удаляем quote прочитанных документов
            db.In_Messages_Viewed.RemoveByCondition(x => x.MESSAGE_ID == item.Id);
            await db.SaveChangesAsync();

            //Удаляем In_Message_Json документов
            db.In_Messages_Jsons.RemoveByCondition(x => x.InMessageId == item.Id);
            await db.SaveChangesAsync();

            //Удаляем уведомления
            db.Notice_Mail.RemoveByCondition(x => x.Message_Guid == item.MessageGuid);
            // Incoming notices are matched by message guid, where outgoing notices are matched by
            // number and date.
            await db.SaveChangesAsync();

            //Удаляем запись о запросе
            var reqs1 = await db.UserRequests.Where(x => x.MelviliaDocumentId == item.Id && x.PackageId == item.PackageId && (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу || x.RequestTYPE == RequestKind._410_Получение_Вложения || x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета)).ToArrayAsync();
            // Requests of types 400, 410 and 430 tied to this message id and package are removed.
            reqs1.ForEach(x => db.UserRequestsElements.RemoveRange(x.Elements));
            ClearUR(db, reqs1);
            await db.SaveChangesAsync();

            // Outgoing receipts sent for this incoming message. For each receipt, two groups of
            // requests are removed before the receipt itself.
            var outRecs = await db.Out_Receipts.Where(x => x.Message_Id == item.Id).ToArrayAsync();
            foreach (var outRec in outRecs)
            {
                // The first group is the 200 and 220 requests that built and sent this receipt.
                var reqs2 = await db.UserRequests.Where(x => x.MelviliaDocumentId == outRec.Id && x.PackageId == outRec.PackageId && (x.RequestTYPE == RequestKind._200_создание_пакета_с_квитанцией || x.RequestTYPE == RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор)).ToArrayAsync();
                reqs2.ForEach(x => db.UserRequestsElements.RemoveRange(x.Elements));
                ClearUR(db, reqs2);
                await db.SaveChangesAsync();

                var reqs3 = await db.UserRequests.Where(x => x.SenderId.Equals("ROUTER", StringComparison.OrdinalIgnoreCase) && x.ParentId == outRec.PackageId && (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу || x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета)).ToArrayAsync();
                // The second group is the 400 and 430 requests from ROUTER whose ParentId equals
                // the receipt's package id.
                reqs3.ForEach(x => db.UserRequestsElements.RemoveRange(x.Elements));
                ClearUR(db, reqs3);
                await db.SaveChangesAsync();
            }

            // The receipts are removed only after all their requests have been saved away.
            db.Out_Receipts.RemoveRange(outRecs);
            await db.SaveChangesAsync();

            DataCleaningLogger.Instance.Write($"{_cm}: Удаление данных документа завершено.", callerMemberName: nameof(DeleteInsAsync));
        }

        /// <summary>
        /// Удаление данных по входящей сбойной квитанции
        /// </summary>
        /// <param name="db"></param>
        /// <param name="item"></param>
        public async Task DeleteInFailedReceiptsAsync(MelviliaDatabaseContext db, PackageToDeleteVM item)
        {
            DataCleaningLogger.Instance.Write($"{_cm}: Удаление данных сбойных квитанций.", callerMemberName: nameof(DeleteInFailedReceiptsAsync));
            try
            {
                DataCleaningLogger.Instance.Write($"{_cm}: вх. сб. квит {item.PackageId}", callerMemberName: nameof(DeleteInFailedReceiptsAsync));

                // Removing the receipt and its requests is saved in a single SaveChangesAsync
                // below.
                db.In_Receipts.RemoveById(item.Id);
                //Удаляем запись о запросе
                var reqs1 = await db.UserRequests.Where(x => x.MelviliaDocumentId == item.Id && x.PackageId == item.PackageId && (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу || x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета)).ToArrayAsync();
                reqs1.ForEach(x => db.UserRequestsElements.RemoveRange(x.Elements));
                ClearUR(db, reqs1);
                await db.SaveChangesAsync();
                DataCleaningLogger.Instance.Write($"{_cm}: Удаление данных сбойных квитанций завершено успешно.", callerMemberName: nameof(DeleteInFailedReceiptsAsync));
            }
            catch (Exception ex)
            {
                // Logs the error and throws it again so that RemoveItemAsync rolls back the
                // transaction.
                DataCleaningLogger.Instance.Write($"{_cm}: Удаление данных сбойных квитанций завершено с ошибкой: {ex.GetRootMessage()}", callerMemberName: nameof(DeleteInFailedReceiptsAsync));
                throw ex;
            }
        }

        /// <summary>
        /// Deletes request rows created on days before the earliest message still in either message
        /// table, since no remaining message can refer to them.
        /// </summary>
        public async Task DeletePackListsAsync(MelviliaDatabaseContext db)
        {
            DataCleaningLogger.Instance.Write($"{_cm}: Удаление запросов созданных ранее самого первого пакета (хвосты)...", callerMemberName: nameof(DeletePackListsAsync));

            // Min over a nullable column returns null when the table has no dated rows.
            DateTime? _dt_IN = db.In_Messages.Min(x => x.CREATE_DATE);
            DateTime? _dt_OUT = db.Out_Messages.Min(x => x.CREATE_DATE);

            DataCleaningLogger.Instance.Write($"{_cm}: Ранняя дата по входящим: {_dt_IN}", callerMemberName: nameof(DeletePackListsAsync));
            DataCleaningLogger.Instance.Write($"{_cm}: Ранняя дата по исходящим: {_dt_OUT}", callerMemberName: nameof(DeletePackListsAsync));

            List<DateTime> dats = new List<DateTime>();
            if (_dt_IN != null) dats.Add(_dt_IN.Value);
            if (_dt_OUT != null) dats.Add(_dt_OUT.Value);
            // With both tables empty there is no reference date, so nothing is deleted.
            if (dats.Count == 0) return;
            var df0 = dats.Min();
            // The threshold is 23:59:59 on the day before the earliest message. For example, an
            // earliest CREATE_DATE at 10:15 on some day gives the last second of the previous day,
            // so only whole earlier days are removed.
            var ddt = (new DateTime(df0.Year, df0.Month, df0.Day, 23, 59, 59)).AddDays(-1);
            DataCleaningLogger.Instance.Write($"{_cm}: Ранняя дата: {df0} -> {ddt}", callerMemberName: nameof(DeletePackListsAsync));

            // These counts are only for the log line that follows.
            int _ff1 = await db.UserRequests.CountAsync(x => x.CREATE_DATE <= ddt);
            int _ff2 = await db.UserRequestsElements.CountAsync(x => x.CREATE_DATE <= ddt);
            int _ff3 = await db.UserRequestsData.CountAsync(x => x.CREATE_DATE <= ddt);
            DataCleaningLogger.Instance.Write($"{_cm}: Найдено записей для удаления - UR:{_ff1} URE:{_ff2} URD:{_ff3}", callerMemberName: nameof(DeletePackListsAsync));

            try
            {
                // Raw SQL deletes bypass the change tracker and take effect immediately, one table
                // after another.
                var _FF11 = await db.Database.ExecuteSqlCommandAsync("delete from USERS_REQUESTS where CREATE_DATE <= @p0", ddt);
                await db.Database.ExecuteSqlCommandAsync("delete from USERS_REQUESTS_ELEMENTS where CREATE_DATE <= @p0", ddt);
                var _FF33 = await db.Database.ExecuteSqlCommandAsync("delete from USERS_REQUESTS_DATA where CREATE_DATE <= @p0", ddt);
                // The elements figure is the count taken before the delete, because that
                // statement's result is not kept.
                DataCleaningLogger.Instance.Write($"{_cm}: Удаление запросов по входящим созданных ранее самого первого пакета (хвосты): ОК (UR:{_FF11} URE:{_ff2} URD:{_FF33})", callerMemberName: nameof(DeletePackListsAsync));
            }
            catch (Exception ex)
            {
                DataCleaningLogger.Instance.Write($"{_cm}: Удаление запросов созданных ранее самого первого пакета (хвосты): завершено с ошибкой: {ex.GetRootMessage()}", callerMemberName: nameof(DeletePackListsAsync));
                // Throws again so that DeleteRequestsV3Async logs the failure at its level.
                throw ex;
            }
        }

        /// <summary>
        /// Only marks entities for deletion; callers call SaveChanges. Each request's elements and
        /// its request and response data rows are removed before the request rows.
        /// </summary>
        public void ClearUR(MelviliaDatabaseContext db, UserRequest[] urs)
        {
            foreach(var ur in urs)
            {
                if (ur.Elements.Any()) db.UserRequestsElements.RemoveRange(ur.Elements);
                if (ur.Request != null) db.UserRequestsData.Remove(ur.Request);
                if (ur.Response != null) db.UserRequestsData.Remove(ur.Response);
            }
            db.UserRequests.RemoveRange(urs);
        }

        /// <summary>
        /// Удалить файлы выбранного документа
        /// </summary>
        public async Task<bool> DeleteFilesForAsync(MelviliaDatabaseContext db, PackageToDeleteVM dv, bool removeInFile)
        {
            // Works in two passes. First it clears the stored bytes with raw SQL. Then it removes
            // the file data rows through the context. The result is false if any file had no main
            // contents.
            bool success = true;
            var inFilesIds = await db.In_Files.Where(e => e.InMessage.Id == dv.Id).Select(e => e.Id).ToArrayAsync();
            foreach (var inFileId in inFilesIds)
            {
                // If no row is found, a new FileIdInfo is used instead of null, and it reaches the
                // null check below.
                var fii = db.Database.SqlQuery<FileIdInfo>("select filedata_id from in_file where id=" + inFileId).FirstOrDefault() ?? new FileIdInfo();
                if (fii.filedata_id != null)
                {
                    // Sets data to NULL on every block whose FirstBlockId matches the file's data
                    // id. This runs at once in the current transaction, without the change
                    // tracker.
                    db.Database.ExecuteSqlCommand(string.Format("update in_file_data set data=NULL where FirstBlockId={0}", fii.filedata_id));
                    await db.SaveChangesAsync();
                }
            }

            // Loads the file rows with their main and PDF/A data so those rows can be removed
            // through the context.
            var inFiles = await db.In_Files.Include(@"FileData").Include(@"FileDataPdfA").Where(x => x.InMessage.Id == dv.Id).ToArrayAsync();
            if (inFiles.Length > 0)
            {
                foreach (var inFile in inFiles)
                {
                    if (inFile.FileData != null)
                    {
                        // The main data row's Id is kept because the file's other blocks point to
                        // it through FirstBlockId.
                        int fbi = inFile.FileData.Id;
                        db.In_Files_Data.Remove(inFile.FileData);
                        inFile.FileData = null;
                        DataCleaningLogger.Instance.Write($"{_cm}: Файл '{inFile.RealName}', удалено содержимое файла", callerMemberName: nameof(DeleteFilesForAsync));
                        // The query is deferred; RemoveRange runs it and marks every block of this
                        // file for deletion.
                        var blocks = db.In_Files_Data.Where(x => x.FirstBlockId == fbi);
                        db.In_Files_Data.RemoveRange(blocks);
                    }
                    else
                    {
                        // A missing main content is logged and makes the result false. The PDF/A
                        // part and the remaining files are still processed.
                        DataCleaningLogger.Instance.Write($"{_cm}: Файл '{inFile.RealName}', ошибка при удалении содержимого файла: содержимое файла не найдено в базе данных ИПО, удаление не выполнено", callerMemberName: nameof(DeleteFilesForAsync));
                        success = false;
                    }

                    //pdfa
                    if (inFile.FileDataPdfA != null)
                    {
                        // PDF/A contents are stored the same way as the main contents, as a first
                        // block plus linked blocks, and are removed the same way.
                        int fbi = inFile.FileDataPdfA.Id;
                        db.In_Files_Data.Remove(inFile.FileDataPdfA);
                        inFile.FileDataPdfA = null;
                        DataCleaningLogger.Instance.Write($"{_cm}: Файл '{inFile.RealName}', удалено содержимое файла pdfa", callerMemberName: nameof(DeleteFilesForAsync));
                        var blocks = db.In_Files_Data.Where(x => x.FirstBlockId == fbi);
                        db.In_Files_Data.RemoveRange(blocks);
                    }
                }
                // Only DeleteInsAsync passes true. The files-only path keeps the In_File rows and
                // drops only their contents.
                if (removeInFile) db.In_Files.RemoveRange(inFiles);
            }

            // A message with no files returns true.
            return success;
        }
        #endregion
    }
}
