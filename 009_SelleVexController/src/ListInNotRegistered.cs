/*
 * Builds the list of incoming documents not yet registered in СЭД from БД ИПО. RefreshAsync loads
 * the messages once, then the outgoing receipts for TrackedDateOut and the view marks for
 * TrackedDateIn. CreateDocIn turns each message into a DocIn, taking its files, receipts and
 * viewed flag from those preloaded collections. GetBadCount counts over the already loaded Data
 * without a query. UpdateAddrsAndReceipts reloads only one document's receipts.
 */
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Входящие документы, не зарегистрированные в СЭД: для регистрации, отказанные и сбойные (папки 5, 7, 8)
    /// </summary>
    public sealed class ListInNotRegistered : BaseDataList<ListInNotRegistered, DocIn>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            var inMsgs = await In_Message_Repository.Select_ForNonReg_ListAsync(db);
            // Receipts and view marks are fetched once for the whole list and matched to each
            // message in memory, so a message costs no extra query.
            var outRecs = Out_Receipt_Repository.Select_List(db, TrackedDateOut);
            var viewedList = await In_Message_Viewed_Repository.SelectListAsync(db, TrackedDateIn);

            foreach (var inMsg in inMsgs)
                Data.Add(CreateDocIn(inMsg, outRecs, viewedList));
        }

        /// <summary>
        /// Количество сбойных документов, полученных за последние 7 дней и ещё не обработанных повторно
        /// </summary>
        public int GetBadCount()
        {
            // If today is day D, the window starts at midnight of day D−7, so it spans eight
            // calendar days counting today.
            var fromDate = DateTime.Now.Date.AddDays(-7);
            // A document without CreateDate is never counted, and neither is one already
            // reprocessed.
            return Data.Count(x => x.Status == IncomingDocumentStatus._02_Сб_Дост_Подтв && x.RepeatType != RepeatTypeKind.Повторно_обработан
                                   && x.CreateDate != null && x.CreateDate.Value >= fromDate);
        }

        /// <summary>
        /// Перечитывает квитанции документа из БД ИПО
        /// </summary>
        public void UpdateAddrsAndReceipts(DocIn doc)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // Replaces the whole ReceiptList with a new list; files and other fields of the
                // document stay as they were.
                doc.ReceiptList = Out_Receipt_Repository.Select_List2(db, TrackedDateOut, new[] { doc.Id });
            }
        }

        /// <summary>
        /// Входящий документ для папок по записи БД ИПО: файлы, квитанции, отметка просмотра
        /// </summary>
        internal static DocIn CreateDocIn(In_Message inMsg, List<Out_Receipt_ViewModel> outRecs, InMsgViewed[] viewedList)
        {
            var inDoc = new DocIn(inMsg.Id);
            // Contents is trimmed, and null stays null. The viewed flag is true only if a mark
            // exists for this message and the current user's id; marks left by other users do not
            // count.
            inDoc.FillBy(inMsg.MessageGuid, inMsg.DateSend, inMsg.CREATE_DATE, inMsg.ReceiveDate, inMsg.SENDER_ID_ABONENT, inMsg.SENDER_ID, inMsg.SENDER_NAME,
                inMsg.Reg_Number, inMsg.Regdate, inMsg.Contents?.Trim(), inMsg.Author, inMsg.Confident, inMsg.Message_Type, inMsg.Status,
                inMsg.Refusal_Reason, inMsg.Refusal_Date, inMsg.RepeatType, inMsg.Hidden,
                viewedList.Any(x => x.MESSAGE_ID == inMsg.Id && x.UserIdMELVILIA == SharedSettings.Current.UserId),
                inMsg.PackageId, inMsg.UserIdMELVILIA, inMsg.IsOais);

            // A message with null Files keeps an empty file list, and FileCount is not assigned.
            if (inMsg.Files != null)
            {
                foreach (var file in inMsg.Files)
                    inDoc.AttachedFileList.Add(new In_File_ViewModel(inMsg.Id, file.Id, file.RealName, file.AttachName, file.Size, file.CountEDS,
                        file.CertOwner, file.ServiceTag, file.Folder_Num, file.BlocksCount, file.AttachmentId));
                inDoc.FileCount = inDoc.AttachedFileList.Count;
            }

            // Receipts are matched by Message_Id, so a message with none keeps an empty
            // ReceiptList.
            foreach (var outRec in outRecs.Where(x => x.Message_Id == inMsg.Id))
                inDoc.ReceiptList.Add(new Receipt_ViewModel(outRec));

            return inDoc;
        }

        #endregion Методы
    }
}
