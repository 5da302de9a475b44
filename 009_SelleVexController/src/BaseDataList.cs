/*
 * Provides singleton data lists that each reload their rows from the database repositories for a
 * date range. BaseDataList gives each derived list one lazily created shared instance, an empty
 * Data list, tracking-window start dates taken from shared settings, and a duplicate-code check
 * for addressees. Each Refresh clears Data first and then rebuilds it, so callers see only the
 * rows of the latest call. The not-registered list loads messages, files, outgoing receipts and
 * viewed marks for the range in four queries, then joins them in memory by message id.
 */
using GarbeVio;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SelleVex.Controller
{
    /// <summary>
    /// L is the derived list type itself, so Instance returns the concrete list. T is the row type
    /// held in Data.
    /// </summary>
    public abstract class BaseDataList<L, T>
        where L : new()
    {
        /// <summary>
        /// Each closed generic type has its own static field, so every derived list gets one
        /// instance, created on first access to Instance. Lazy's default mode makes that creation
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<L> lazy = new Lazy<L>(() => new L());

        public static L Instance => lazy.Value;

        /// <summary>
        /// Returns midnight today minus TrackedPeriodIn days. At 14:30 with a period of 7 it yields
        /// 00:00 seven days ago, so the whole first day is included.
        /// </summary>
        protected DateTime TrackedDateIn
        {
            get
            {
                var d = DateTime.Now ;
                d = d.Date;
                return d.AddDays(-SharedSettings.Current.TrackedPeriodIn);
            }
        }

        /// <summary>
        /// Same calculation as TrackedDateIn, but with the TrackedPeriodOut setting.
        /// </summary>
        protected DateTime TrackedDateOut
        {
            get
            {
                var d = DateTime.Now; 
                d = d.Date;
                return d.AddDays(-SharedSettings.Current.TrackedPeriodOut);
            }
        }

        protected BaseDataList()
        {           
            Data = new List<T>();
        }

        public List<T> Data { get; internal set; }

        /// <summary>
        /// Обновление данных списка (списки папок переопределяют)
        /// </summary>
        public virtual Task RefreshAsync(MelviliaDatabase.MelviliaDatabaseContext db)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Flags every addressee whose non-empty SmdoCode occurs more than once in the list,
        /// including the first occurrence: codes A, B, A mark entries one and three. The comparison
        /// is ordinal and case-sensitive, entries with null or empty codes are skipped, and the
        /// scan costs n² comparisons.
        /// </summary>
        internal void ChechAddresseeErrors(List<Addressee> adrs)
        {
            for (int i = 0; i < adrs.Count; i++)
            {
                var adr = adrs[i];
                if (!string.IsNullOrEmpty(adr.SmdoCode) && adrs.Where(x => adr.SmdoCode.Equals(x.SmdoCode)).Count() > 1)
                {
                    adr.AddToErrorList(new AddresseeError(Parameters.AddresseeErrorKind.OrgDuplication, true));
                }
            }
        }
    }

    public sealed class UnloadListInErrorDocuments : BaseDataList<UnloadListInErrorDocuments, DocInError>
    {

        public void Refresh(MelviliaDatabase.MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo)
        {
            Data.Clear();
            var tmp = GeneralViewModels.In_Message_Error_Repository.Select_List_DoubleDate(db, dateFrom, dateTo);
            for (int i = 0; i < tmp.Count; i++)
            {
                var inMsg = tmp[i];
                // CREATE_DATE.Value throws if a row has no creation date, which ends the refresh
                // with Data partly filled.
                Data.Add(new DocInError(inMsg.PackageId, inMsg.CREATE_DATE.Value, inMsg.RepeatType, inMsg.Refusal_Reason, inMsg.UserIdStream));
            }
        }
    }

    public sealed class UnloadListInErrorReceipts : BaseDataList<UnloadListInErrorReceipts, In_Receipt_Error_ViewModel>
    {
        public void Refresh(MelviliaDatabase.MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo)
        {
            Data.Clear();
            var tmp = GeneralViewModels.In_Receipt_Repository.Select_List_DoubleDate(db, dateFrom, dateTo, true);
            foreach (var inRcp in tmp)
            {
                var inr = new In_Receipt_Error_ViewModel(inRcp);
                Data.Add(inr);
            }
        }
    }

    public sealed class UnloadListInNotRegistered : BaseDataList<UnloadListInNotRegistered, DocIn>
    {
        public void Refresh(MelviliaDatabase.MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo, bool adminProc)
        {
            Data.Clear();
            // Any exception stops the load silently, leaving Data with the documents added before
            // it.
            try
            {
                // All four queries use the same range, and each message is matched against the
                // results in memory.
                var inMsgs = GeneralViewModels.In_Message_Repository.Select_List_DoubleDate(db, dateFrom, dateTo);
                var inFls = GeneralViewModels.In_File_Repository.Select_List_DoubleDate(db, dateFrom, dateTo);
                var outRcps = GeneralViewModels.Out_Receipt_Repository.Select_List_DoubleDate(db, dateFrom, dateTo);
                var viewedMessages = GeneralViewModels.In_Message_Viewed_Repository.Select_List_DoubleDate(db, dateFrom, dateTo);

                foreach (var inMsg in inMsgs)
                {
                    var docIn = new DocIn(inMsg.Id);
                    // The viewed flag is true only if a viewed record exists for this message and
                    // for the current user id from SharedSettings.
                    docIn.FillBy(inMsg.MessageGuid, inMsg.DateSend, inMsg.CREATE_DATE, inMsg.ReceiveDate, inMsg.SENDER_ID_ABONENT, inMsg.SENDER_ID, inMsg.SENDER_NAME, inMsg.Reg_Number, inMsg.Regdate, inMsg.Contents?.Trim(), inMsg.Author, inMsg.Confident, inMsg.Message_Type, inMsg.Status, inMsg.Refusal_Reason, inMsg.Refusal_Date, inMsg.RepeatType, inMsg.Hidden, viewedMessages.Any(x => x.MESSAGE_ID == inMsg.Id && x.UserIdMELVILIA == SharedSettings.Current.UserId), inMsg.PackageId, inMsg.UserIdMELVILIA, inMsg.IsOais);
                    foreach (var file in inFls.Where(x => x.InMessage != null && x.InMessage.Id == inMsg.Id))
                        docIn.AttachedFileList.Add(new In_File_ViewModel(inMsg.Id, file.Id, file.RealName, file.AttachName, file.Size, file.CountEDS, file.CertOwner, file.ServiceTag, file.Folder_Num, file.BlocksCount, file.AttachmentId));
                    // FileCount is set after the files are attached, so it equals the number of
                    // matched files.
                    docIn.FileCount = docIn.AttachedFileList.Count;

                    foreach (var outrcp in outRcps.Where(x => x.Message_Id == inMsg.Id))
                    {
                        docIn.ReceiptList.Add(new Receipt_ViewModel(outrcp));
                    }

                    // With adminProc true, only senders whose code starts with AP or Orgoais
                    // (ignoring case) are kept. With false, only the rest are kept.
                    if (adminProc == (docIn.SenderCode.StartsWithIgnoreCase("AP") || docIn.SenderCode.StartsWithIgnoreCase("Orgoais")))
                    {
                        Data.Add(docIn);
                    }
                }
            }
            catch { }
        }
    }
}
