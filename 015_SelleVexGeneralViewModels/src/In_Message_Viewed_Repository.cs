/*
 * Reads and records which incoming messages users have viewed, using Entity Framework queries
 * against the Melvilia database context. Both read methods join viewed rows to their messages,
 * filter on the message's receive date and return the viewed row's id, message id and user id. The
 * async read also requires the delivered-and-confirmed status. The read methods use a context
 * passed in by the caller, while the insert creates and disposes its own context on each call.
 */
using SelleVex.MelviliaDatabase;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.GeneralViewModels
{
    public static class In_Message_Viewed_Repository
    {
        //Просмотрено ли письмо
        public static async Task<InMsgViewed[]> SelectListAsync(MelviliaDatabaseContext db, DateTime trackedDate)
        {
            //Находим массив просмотренных сообщений
            InMsgViewed[] msgViewed = new InMsgViewed[] { };
            // The inner join drops viewed rows whose MESSAGE_ID matches no message, and the
            // trackedDate bound is inclusive.
            var result = await (from viewedMsg in db.In_Messages_Viewed
                                   join inMsg in db.In_Messages on viewedMsg.MESSAGE_ID equals inMsg.Id
                                   where inMsg.ReceiveDate >= trackedDate && inMsg.Status == SelleVex.Enumerates.IncomingDocumentStatus._20_DeliveredAndConfirmed
                                   select new { viewedMsg.Id, viewedMsg.MESSAGE_ID, viewedMsg.UserIdMELVILIA }).ToArrayAsync();
            //result в любом случае будет возвращать объект, однако он может оказаться пуст
            if (result != null)
            {
                // When nothing matches, ToArrayAsync gives an empty array, so an empty array of
                // the same length is returned.
                msgViewed = new InMsgViewed[result.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    var resultMsgViewed = result[i];
                    msgViewed[i] = new InMsgViewed(resultMsgViewed.Id, resultMsgViewed.MESSAGE_ID, resultMsgViewed.UserIdMELVILIA);
                }
            }
            return msgViewed;
        }

        //Выбирает просмотренные заявки в интревале между датами
        public static IEnumerable<In_Message_Viewed_ViewModel> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo)
        {
            List<In_Message_Viewed_ViewModel> result = new List<In_Message_Viewed_ViewModel>();

            // Both bounds are inclusive, so a dateTo at midnight leaves out messages received
            // later that day. The query runs synchronously at ToList.
            var res = (from viewedMsg in db.In_Messages_Viewed
                                   join inMsg in db.In_Messages on viewedMsg.MESSAGE_ID equals inMsg.Id
                                   where inMsg.ReceiveDate >= dateFrom && inMsg.ReceiveDate <= dateTo
                                   select new { viewedMsg.Id, viewedMsg.MESSAGE_ID, viewedMsg.UserIdMELVILIA }).ToList();
            foreach(var item in res)
            {
                result.Add(new In_Message_Viewed_ViewModel {
                    Id = item.Id,
                    MESSAGE_ID = item.MESSAGE_ID,
                    UserIdMELVILIA = item.UserIdMELVILIA
                });  
            }

            return result;
        }

        public static async Task InsertAsync(int messageId, int userId)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                In_Message_Viewed message = new In_Message_Viewed();
                message.MESSAGE_ID = messageId;
                message.UserIdMELVILIA = userId;
                // The view time is the server's local time, not UTC.
                message.VIEW_DATE = DateTime.Now;
                db.In_Messages_Viewed.Add(message);
                // A new row is added on each call, with no check for an existing row for the same
                // message and user.
                await db.SaveChangesAsync();
            }
        }
    }
}
