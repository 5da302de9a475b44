using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    public sealed class ListInToRegisterOais : BaseDataList<ListInToRegisterOais, DocIn>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            var allInMsgs = await In_Message_Repository.Select_ToRegOais_ListAsync(db, TrackedDateIn);
            var outRecs = Out_Receipt_Repository.Select_List(db, TrackedDateOut);
            var viewedList = await In_Message_Viewed_Repository.SelectListAsync(db, TrackedDateIn);
            var inMsgs = allInMsgs.Where(x => x.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed && 
                (x.SENDER_ID.StartsWithIgnoreCase("AP") || x.SENDER_ID.EqualsIgnoreCase("Orgoais")));

            foreach (var inMsg in inMsgs)
            {
                var inDoc = new DocIn(inMsg.Id);
                inDoc.FillBy
                (
                    inMsg.MessageGuid,
                    inMsg.DateSend,
                    inMsg.CREATE_DATE,
                    inMsg.ReceiveDate,
                    inMsg.SENDER_ID_ABONENT,
                    inMsg.SENDER_ID,
                    inMsg.SENDER_NAME,
                    inMsg.Reg_Number,
                    inMsg.Regdate,
                    inMsg.Contents?.Trim(),
                    inMsg.Author,
                    inMsg.Confident,
                    inMsg.Message_Type,
                    inMsg.Status,
                    inMsg.Refusal_Reason,
                    inMsg.Refusal_Date,
                    inMsg.RepeatType,
                    inMsg.Hidden,
                    viewedList.Any(x => x.MESSAGE_ID == inMsg.Id && x.UserIdMELVILIA == SharedSettings.Current.UserId),
                    inMsg.PackageId,
                    inMsg.UserIdMELVILIA,
                    inMsg.IsOais
                );

                if (inMsg.Files != null)
                {
                    foreach (var file in inMsg.Files)
                    {
                        inDoc.AttachedFileList.Add
                        (
                            new In_File_ViewModel
                            (
                                inMsg.Id,
                                file.Id,
                                file.RealName,
                                file.AttachName,
                                file.Size,
                                file.CountEDS,
                                file.CertOwner,
                                file.ServiceTag,
                                (int)file.Folder_Num,
                                file.BlocksCount,
                                file.AttachmentId
                            )
                        );
                    }

                    inDoc.FileCount = inDoc.AttachedFileList.Count;
                }

                var myOutRecs = outRecs.Where(x => x.Message_Id == inMsg.Id);
                foreach (var outRec in myOutRecs)
                {
                    inDoc.ReceiptList.Add(new Receipt_ViewModel(outRec));
                }

                Data.Add(inDoc);
            }
        }

        #endregion Методы
    }
}
