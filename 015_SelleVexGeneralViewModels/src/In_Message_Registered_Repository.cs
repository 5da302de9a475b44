/*
 * Stores and reads registration records for incoming messages. Insert opens its own context and
 * commits straight away, while the read methods query through a context owned by the caller.
 * Select_List and Select_List_DoubleDate pair each registration with its message by an inner join
 * on Message_Id = Id, so a registration with no matching message is dropped. Select_List reads
 * without change tracking and copies only chosen message columns; the range variant returns full
 * tracked entities. SelectById and SelectByIdInMessage return one registration, or null when none
 * matches.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.Data.Entity.Core.Objects;
using System.Linq.Expressions;

using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Pairs a registration row (Rc) with the incoming message it refers to.
    /// </summary>
    public class RegisteredMessage
    {
        public In_Message_Registered Rc { get; set; }
        public In_Message Message { get; set; }
    }

    public static class In_Message_Registered_Repository
    {
        public static void Insert(In_Message_Registered message)
        {
            // The trace line is written before the context opens, so it appears even when saving
            // then throws.
            Loggers.TraceLogger.Instance.Write("Добавление записи в In_Message_Registered (ипо)...",
                                               "Insert");
            using (var db = new MelviliaDatabaseContext())
            {
                db.In_Messages_Registered.Add(message);
                // The save happens inside the using block, so the row is committed before the
                // context is disposed. Any database error propagates to the caller.
                db.SaveChanges();
            }
        }

        public static async Task<RegisteredMessage[]> Select_List(MelviliaDatabaseContext db, DateTime trackedDate)
        {
            // The date filter runs before the join, so only registrations with Sed_Docdate on or
            // after trackedDate are matched. Message properties not listed in the projection keep
            // their default values. Because tracking is off, editing the results is not saved
            // through this context.
            return await db.In_Messages_Registered
                .AsNoTracking()
                .Where(registered => registered.Sed_Docdate >= trackedDate)
                .Join(
                db.In_Messages.AsNoTracking(),
                registered => registered.Message_Id,
                message => message.Id,
                (registered, message) => new RegisteredMessage
                {
                    Rc = registered,
                    Message = new In_Message_ForQueries
                    {
                        Id = message.Id,
                        MessageGuid = message.MessageGuid,
                        DateSend = message.DateSend,
                        CREATE_DATE = message.CREATE_DATE,
                        ReceiveDate = message.ReceiveDate,
                        SENDER_ID_ABONENT = message.SENDER_ID_ABONENT,
                        SENDER_ID = message.SENDER_ID,
                        SENDER_NAME = message.SENDER_NAME,
                        Reg_Number = message.Reg_Number,
                        Regdate = message.Regdate,
                        Contents = message.Contents,
                        Author = message.Author,
                        Confident = message.Confident,
                        Message_Type = message.Message_Type,
                        Status = message.Status,
                        Refusal_Reason = message.Refusal_Reason,
                        Refusal_Date = message.Refusal_Date,
                        RepeatType = message.RepeatType,
                        Hidden = message.Hidden,
                        UserIdMELVILIA = message.UserIdMELVILIA,
                        PackageId = message.PackageId
                    }
                })
                .ToArrayAsync();
        }

        public static List<RegisteredMessage> Select_List_DoubleDate(MelviliaDatabaseContext db,
                                                                     DateTime            dateFrom,
                                                                     DateTime            dateTo)
        {
            List<RegisteredMessage> List = new List<RegisteredMessage>();

            // This builds the query without running it. Both Sed_Docdate bounds are inclusive, and
            // the rows stay tracked by db.
            var RegMessageList =
                        db.In_Messages_Registered
                            .Where(
                                   registered => registered.Sed_Docdate >= dateFrom
                                        && registered.Sed_Docdate <= dateTo)
                            .Join(
                                  db.In_Messages,
                                  registered => registered.Message_Id,
                                  message => message.Id,
                                  (registered, message) => new RegisteredMessage
                                                           {
                                                               Rc = registered,
                                                               Message = message
                                                           });

            // The query is sent to the database here.
            List = RegMessageList.ToList();

            return List;
        }

        public static In_Message_Registered SelectById(MelviliaDatabaseContext db, int Id)
        {
            // Matches the registration's own Id and returns null when nothing matches.
            var ReadedItem = (from registered in db.In_Messages_Registered.AsNoTracking()
                              where registered.Id == Id
                              select registered).FirstOrDefault();

            return ReadedItem;
        }

        public static In_Message_Registered SelectByIdInMessage(MelviliaDatabaseContext db, int Id)
        {
            // Matches by Message_Id. No ordering is applied, so if one message has several
            // registrations, the database decides which one is returned.
            var ReadedItem = (from registered in db.In_Messages_Registered.AsNoTracking()
                              where registered.Message_Id == Id
                              select registered).FirstOrDefault();

            return ReadedItem;
        }
    }
}
