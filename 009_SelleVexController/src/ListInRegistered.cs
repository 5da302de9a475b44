/*
 * Lists incoming documents registered in СЭД. RefreshAsync loads the registration records for
 * TrackedDateIn, then the files for those records, then the receipts for their distinct message
 * ids. It builds one DocIn per record, so a message with several records yields several DocIn with
 * the same Id. Each of them carries all files and receipts of that message.
 */
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Входящие документы, зарегистрированные в СЭД (папка 6): по записи о каждой РК
    /// </summary>
    public sealed class ListInRegistered : BaseDataList<ListInRegistered, DocIn>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            var registered = await In_Message_Registered_Repository.Select_List(db, TrackedDateIn);
            var files = In_File_Repository.Select_ListV3(db, TrackedDateIn, registered);
            // Distinct keeps one id per message even when a message has several registration
            // records.
            var receipts = Out_Receipt_Repository.Select_List2(db, TrackedDateOut, registered.Select(x => x.Message.Id).Distinct().ToArray());

            foreach (var rm in registered)
            {
                var inDoc = new DocIn(rm.Message.Id);
                inDoc.FillBy(rm);
                // HiddenLevel is set from the message after FillBy has run.
                inDoc.HiddenLevel = rm.Message.Hidden;
                inDoc.AttachedFileList.AddRange(files.Where(x => x.InMsg == rm.Message.Id));
                inDoc.FileCount = inDoc.AttachedFileList.Count;
                inDoc.ReceiptList.AddRange(receipts.Where(x => x.Message_Id == rm.Message.Id));
                Data.Add(inDoc);
            }
        }

        /// <summary>
        /// Перечитывает квитанции документа из БД ИПО
        /// </summary>
        public void UpdateAddrsAndReceipts(DocIn doc)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                doc.ReceiptList = Out_Receipt_Repository.Select_List2(db, TrackedDateOut, new[] { doc.Id });
            }
        }

        #endregion Методы
    }
}
