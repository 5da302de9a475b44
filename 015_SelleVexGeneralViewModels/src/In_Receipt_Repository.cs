/*
 * Reads and writes receipt rows in the In_Receipts set of the database context. Some methods open
 * and dispose their own context, while others take the caller's context and leave its lifetime to
 * the caller. Queries select by creation date, by failure flag, or through matching outgoing
 * messages, and return either entities or one view-model object per row. Insert stamps package,
 * parent and current user onto a receipt before saving it, and UnFail clears the failure flag on
 * every receipt of a package.
 */
using SelleVex.MelviliaDatabase;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.GeneralViewModels
{
    public static class In_Receipt_Repository
    {
        /// <summary>
        /// Saves the receipt in a fresh context; its Id is read after SaveChanges, once the store
        /// has assigned it, and that value is returned.
        /// </summary>
        public static int Insert(In_Receipt receipt, string packageId, string parentId)
        {
            int id = -1;
            using (MelviliaDatabaseContext melviliaContext = new MelviliaDatabaseContext()) {
                receipt.PackageId = packageId;
                receipt.ParentId = parentId;
                // The user comes from the current shared settings rather than from a parameter, so
                // the stored user is whoever is current at insert time.
                receipt.UserIdStream = Parameters.SharedSettings.Current.UserId;
                receipt.DateSent = receipt.DateSent;

                melviliaContext.In_Receipts.Add(receipt);
                melviliaContext.SaveChanges();
                id = receipt.Id;
            }

            return id;
        }

        /// <summary>
        /// Synchronous counterpart of GetAsync that opens its own context; when no row matches, the
        /// result is an empty array.
        /// </summary>
        public static In_Receipt_Error_ViewModel[] Get(DateTime trackedDate, bool IsFailed)
        {
            In_Receipt_Error_ViewModel[] result = new In_Receipt_Error_ViewModel[] { };
            using (MelviliaDatabaseContext melviliaContext = new MelviliaDatabaseContext()) {
                // Only a lower bound applies and it is inclusive, so a receipt created exactly at
                // trackedDate is returned along with every later one.
                In_Receipt[] list_in_error = melviliaContext.In_Receipts.Where(x => x.CREATE_DATE.Value >= trackedDate && x.IsFailed == IsFailed).ToArray();
                result = new In_Receipt_Error_ViewModel[list_in_error.Length];
                for (int i = 0; i < list_in_error.Length; i++) {
                    In_Receipt_Error_ViewModel dto = new In_Receipt_Error_ViewModel(list_in_error[i]);

                    result[i] = dto;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs on the caller's context, and the list is sized to the number of rows fetched before
        /// the view models are built.
        /// </summary>
        public static async Task<List<In_Receipt_Error_ViewModel>> GetAsync(MelviliaDatabaseContext db, DateTime trackedDate, bool IsFailed)
        {
            In_Receipt[] items = await db.In_Receipts.Where(x => x.CREATE_DATE.Value >= trackedDate && x.IsFailed == IsFailed).
                ToArrayAsync();

            List<In_Receipt_Error_ViewModel> result = new List<In_Receipt_Error_ViewModel>(items.Length);

            for (int i = 0; i < items.Length; i++) {
                In_Receipt_Error_ViewModel dto = new In_Receipt_Error_ViewModel(items[i]);
                result.Add(dto);
            }

            return result;
        }

        /// <summary>
        /// Both date bounds are inclusive and compare full timestamps, so a dateTo at midnight
        /// excludes receipts created later that same day.
        /// </summary>
        public static List<In_Receipt> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo, bool IsFailed)
        {
            List<In_Receipt> res = new List<In_Receipt>();

            res = db.In_Receipts.Where(x => x.CREATE_DATE.Value >= dateFrom && x.CREATE_DATE.Value <= dateTo && x.IsFailed == IsFailed).ToList();
            return res;
        }

        /// <summary>
        /// Here the dates do not filter receipts directly: BaseRepo builds a predicate on
        /// Out_Messages, and a receipt is kept only when its MESSAGE_ID equals the Id of a selected
        /// message.
        /// </summary>
        public static List<In_Receipt> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo, bool IsFailed, List<int> cardRegIsnList)
        {
            List<In_Receipt> res = new List<In_Receipt>();

            var predicate = BaseRepo.CreatePredicateForOutMessageDoubleDate(dateFrom, dateTo, cardRegIsnList);

            var o_m = db.Out_Messages.Where(predicate);

            var res_1 = db.In_Receipts.Join(o_m, receipt => receipt.MESSAGE_ID, message => message.Id, (receipt, message) => receipt);

            // The join stays an unexecuted query until ToList, so the message predicate, the join
            // and the failure filter run together as one database query.
            res = res_1.Where(x => x.IsFailed == IsFailed).ToList();
            return res;
        }

        /// <summary>
        /// Returns an empty list without touching the database when no ids are given.
        /// </summary>
        public static List<In_Receipt_ViewModel> SelectByMessagesIds(MelviliaDatabaseContext db, int[] messagesIds, bool IsFailed)
        {
            var output = new List<In_Receipt_ViewModel>();

            if (messagesIds.Count() == 0)
                return output;

            // The anonymous projection loads only these columns, and Contains on the id array
            // becomes a membership test in the query.
            var q = db.In_Receipts.Where(receipt => messagesIds.Contains(receipt.MESSAGE_ID) && receipt.IsFailed == IsFailed).
                Select(receipt => new { receipt.Id, receipt.MESSAGE_ID, receipt.ADDRESSEE_ID, receipt.RECEIPT_GUID, receipt.DateSent, receipt.ERROR_CODE, receipt.ACK_RESULT, receipt.STATUS, receipt.UserIdStream, receipt.ParentId, receipt.PackageId }).ToList();

            foreach (var item in q) {
                var receipt = new In_Receipt_ViewModel(item.Id, item.MESSAGE_ID, item.ADDRESSEE_ID, item.RECEIPT_GUID, item.DateSent, item.ERROR_CODE, item.ACK_RESULT, item.STATUS, item.UserIdStream, item.ParentId, item.PackageId);

                output.Add(receipt);
            }

            return output;
        }

        /// <summary>
        /// Loads every receipt with the given package id, clears IsFailed on each through change
        /// tracking, and saves them in one call; with no matching rows nothing is written.
        /// </summary>
        public static void UnFail(string pid)
        {
            using (MelviliaDatabaseContext melviliaContext = new MelviliaDatabaseContext()) {
                var receiptList = melviliaContext.In_Receipts.Where(x => x.PackageId == pid).ToList();

                receiptList.ForEach(x => x.IsFailed = false);

                melviliaContext.SaveChanges();
            }
        }
    }
}
