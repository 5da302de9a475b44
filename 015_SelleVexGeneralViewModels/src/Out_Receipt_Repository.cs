/*
 * Stores and reads outgoing receipt rows and turns them into view models. Some queries run on a
 * context the caller supplies. The others open their own context and dispose it before returning.
 * Receipts link to incoming messages by matching Message_Id to In_Messages.Id, and the date and
 * status filters are applied to those messages. Query rows are projected into anonymous types and
 * materialized first, and only then copied into view models in memory.
 */
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelleVex.Extensions;
using System;

namespace SelleVex.GeneralViewModels
{
    public static class Out_Receipt_Repository
    {
        /// <summary>
        /// Adds the receipt in a fresh context and returns its Id. The Id is read after
        /// SaveChanges, so it holds the key the database assigned. If saving throws, the exception
        /// propagates to the caller.
        /// </summary>
        public static int Insert(Out_Receipt receipt)
        {
            int id = -1;
            using (var db = new MelviliaDatabaseContext(null))
            {
                db.Out_Receipts.Add(receipt);
                db.SaveChanges();
                id = receipt.Id;
            }
            return id;
        }
        /// <summary>
        /// Runs on the caller's context. It is an inner join, so a receipt with no matching
        /// incoming message is never returned.
        /// </summary>
        public static System.Collections.Generic.List<Out_Receipt_ViewModel> Select_List(SelleVex.MelviliaDatabase.MelviliaDatabaseContext db, System.DateTime trackedDate)
        {
            System.Collections.Generic.List<Out_Receipt_ViewModel> results;
            results = new System.Collections.Generic.List<Out_Receipt_ViewModel>();
            // A receipt qualifies if its message arrived on or after trackedDate, or if the
            // message is in either of the two listed statuses at any date. Older messages in those
            // statuses are therefore still included.
            var receipts = from receipt in db.Out_Receipts
                           join inMessage in db.In_Messages on receipt.Message_Id equals inMessage.Id
                           where inMessage.ReceiveDate >= trackedDate ||
                                 inMessage.Status == IncomingDocumentStatus._01_Сб_Дост_НеПодтв ||
                                 inMessage.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв
                           select new
                           {
                               receipt.Id,
                               receipt.Message_Id,
                               receipt.ReceiptGuid,
                               receipt.Smdo_Status,
                               receipt.DateSent,
                               receipt.Errorcode,
                               receipt.Ack_Result,
                               receipt.SentStatus,
                               receipt.PackageId,
                               receipt.Ordernum,
                               receipt.ParentId
                           };

            // ToList runs the query first, so the view model constructor runs in memory and is not
            // part of the database query.
            foreach (var item in receipts.ToList())
            {
                var out_Receipt_ViewModel = new Out_Receipt_ViewModel(item.Id, item.Message_Id, item.ReceiptGuid, item.Smdo_Status, item.DateSent, item.Errorcode, item.Ack_Result, item.SentStatus, item.PackageId, item.Ordernum, item.ParentId);
                results.Add(out_Receipt_ViewModel);
            }

            return results;
        }
        /// <summary>
        /// Selects receipts whose Message_Id appears in msgIds and maps them field by field into
        /// Receipt_ViewModel. An empty msgIds array gives an empty list.
        /// </summary>
        public static System.Collections.Generic.List<Receipt_ViewModel> Select_List2(SelleVex.MelviliaDatabase.MelviliaDatabaseContext db, System.DateTime trackedDate, int[] msgIds)
        {
            System.Collections.Generic.List<Receipt_ViewModel> results;
            results = new System.Collections.Generic.List<Receipt_ViewModel>();
            // msgIds.Contains becomes a set-membership test in the query. Each listed message can
            // contribute any number of receipts.
            var receipts = from r in db.Out_Receipts
                           where msgIds.Contains(r.Message_Id)
                           select new
                           {
                               r.Id,
                               r.Message_Id,
                               r.ReceiptGuid,
                               r.Smdo_Status,
                               r.DateSent,
                               r.Errorcode,
                               r.Ack_Result,
                               r.SentStatus,
                               r.PackageId,
                               r.Ordernum,
                               r.ParentId
                           };

            foreach (var receipt in receipts.ToList())
            {
                var rvm = new Receipt_ViewModel();
                rvm.AckResult = receipt.Ack_Result;
                rvm.CreateDate = receipt.DateSent;
                rvm.ErrorCode = receipt.Errorcode;
                rvm.Id = receipt.Id;
                rvm.Message_Id = receipt.Message_Id;
                // The view model names differ from the entity names: ReceiptGuid goes to MsgId,
                // and DateSent went to CreateDate above.
                rvm.MsgId = receipt.ReceiptGuid;
                rvm.PackageId = receipt.PackageId;
                rvm.ParentId = receipt.ParentId;
                rvm.SentStatus = receipt.SentStatus;
                // Status holds the description text of the enum value. StatusCode, on the next
                // line, keeps the raw value.
                rvm.Status = receipt.Smdo_Status.GetDescriptionV2();
                rvm.StatusCode = receipt.Smdo_Status;
                rvm.OrderNum = receipt.Ordernum;

                results.Add(rvm);
            }

            return results;
        }

        /// <summary>
        /// Both bounds are inclusive and compared on the full DateTime. A dateTo of midnight
        /// excludes messages received later that day. Returns receipt entities, not view models,
        /// read through the caller's context.
        /// </summary>
        public static List<Out_Receipt> Select_List_DoubleDate(MelviliaDatabaseContext db, System.DateTime dateFrom, System.DateTime dateTo)
        {
            return (from receipt in db.Out_Receipts
                    join message in db.In_Messages.Where(x => x.ReceiveDate >= dateFrom && x.ReceiveDate <= dateTo) on receipt.Message_Id equals message.Id
                    select receipt).ToList();
        }

        /// <summary>
        /// Collects receipts whose SentStatus is either of the two listed values and turns each
        /// into an Out_Receipt_ViewModel. The array is in query order. When nothing matches, it is
        /// zero-length.
        /// </summary>
        public static Out_Receipt_ViewModel[] SelectNotSended(MelviliaDatabaseContext db)
        {
            Out_Receipt_ViewModel[] viewModel = null;
            var result = (from x in db.Out_Receipts
                          where x.SentStatus == SentStatusKind.Создана || x.SentStatus == SentStatusKind.НеОтправлена
                          select new
                          {
                              x.Id,
                              x.Message_Id,
                              x.ReceiptGuid,
                              x.Smdo_Status,
                              x.DateSent,
                              x.Errorcode,
                              x.Ack_Result,
                              x.SentStatus,
                              x.PackageId,
                              x.Ordernum,
                              x.ParentId
                          }).ToArray();

            // The array is sized from the materialized result, so each slot is filled by the loop
            // below.
            viewModel = new Out_Receipt_ViewModel[result.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var item = result[i];

                var rvm = new Out_Receipt_ViewModel(item.Id, item.Message_Id, item.ReceiptGuid, item.Smdo_Status, item.DateSent, item.Errorcode, item.Ack_Result, item.SentStatus, item.PackageId, item.Ordernum, item.ParentId);
                viewModel[i] = rvm;
            }

            return viewModel ?? new Out_Receipt_ViewModel[0];

        }

        /// <summary>
        /// Looks up the receipt by Id in a fresh context. If the Id is missing, nothing changes and
        /// SaveChanges has nothing to write.
        /// </summary>
        public static void UpdatePackageId(int id, string packageId)
        {
            using (var db = new MelviliaDatabaseContext(null))
            {
                var item = db.Out_Receipts.FirstOrDefault(x => x.Id == id);
                if (item != null)
                {
                    item.PackageId = packageId;
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Same lookup as UpdatePackageId, but sets SentStatus. An unknown Id is silently ignored.
        /// </summary>
        public static void UpdateSentStatus(int id, SentStatusKind status)
        {
            using (var db = new MelviliaDatabaseContext(null))
            {
                var item = db.Out_Receipts.FirstOrDefault(x => x.Id == id);
                if (item != null)
                {
                    item.SentStatus = status;
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Returns true when at least one receipt matches all of the following: its message has
        /// this exact MessageGuid, the sender id matches ignoring case, and the receipt's Ordernum,
        /// Errorcode and Smdo_Status all equal the arguments.
        /// </summary>
        public static bool CheckExistance(string messageGuid, string senderId, byte ordernum, short errorcode, MessageStatus messageStatus)
        {
            bool result;
            using (var db = new MelviliaDatabaseContext(null))
            {
                var receipt = (from r in db.Out_Receipts
                               join msg in (from m in db.In_Messages
                                            where m.MessageGuid.Equals(messageGuid) &&
                                                  m.SENDER_ID.Equals(senderId, StringComparison.OrdinalIgnoreCase)
                                            select m)
                               on r.Message_Id equals msg.Id
                               where r.Ordernum == ordernum &&
                               r.Errorcode == errorcode &&
                               r.Smdo_Status == messageStatus
                               select r);
                // Count runs the whole query and counts every match. Any count above zero means
                // the receipt exists.
                result = receipt.Count() > 0;
            }
            return result;
        }

        /// <summary>
        /// Compares parentId with PackageId, not ParentId, ignoring case. Returns the first match
        /// or null. The entity is read in a context that is disposed before it is returned.
        /// </summary>
        public static Out_Receipt SelectByParentId(string parentId)
        {
            Out_Receipt result;
            using (var db = new MelviliaDatabaseContext(null))
            {
                result = db.Out_Receipts.Where(x => x.PackageId.Equals(parentId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// The view model is built while the context is still open. The result is null when no
        /// receipt has this Id.
        /// </summary>
        public static Receipt_ViewModel SelectById(int id)
        {
            Receipt_ViewModel result = null;
            Out_Receipt receipt;
            using (var db = new MelviliaDatabaseContext(null))
            {
                receipt = db.Out_Receipts.FirstOrDefault(x => x.Id == id);
                if (receipt != null)
                    result = new Receipt_ViewModel(receipt);
            }
            return result;
        }

    }
}
