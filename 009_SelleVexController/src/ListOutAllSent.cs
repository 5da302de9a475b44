/*
 * Loads sent outgoing documents for TrackedDateOut from БД ИПО as DocOut items with addressees,
 * each addressee's receipts, and files. RefreshAsync makes one batch query per kind for all
 * message ids and joins the results in memory, by Message_Id for documents and by Addressee_Id for
 * receipts. The static SendedOaisDocsCount is shared by every instance and is recomputed from Data
 * at the end of each RefreshAsync.
 */
using SylaVia;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Все отправленные исходящие документы за отслеживаемый период с адресатами и их квитанциями (папки 3, 4)
    /// </summary>
    public sealed class ListOutAllSent : BaseDataList<ListOutAllSent, DocOut>
    {
        /// <summary>
        /// Количество документов ОАИС, отправленных сегодня
        /// </summary>
        public static int SendedOaisDocsCount { get; private set; }

        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            var messages = await Out_Message_Repository.SelectMessages_AllSentAsync(db, TrackedDateOut);
            // The ids of all loaded messages drive the three batch queries below, so the query
            // count does not grow with the number of documents.
            var ids = messages.Select(x => x.Id).ToArray();
            var addressees = Out_Addressee_Repository.SelectByMessagesIds(db, ids);
            var receipts = In_Receipt_Repository.SelectByMessagesIds(db, ids, false);
            var files = Out_File_Repository.SelectByMessagesIds(db, ids);

            foreach (var message in messages)
            {
                var doc = new DocOut(message.Id, message.Rc_Isn, (RcType)message.Rc_Kind, message.Regnum, message.Docdate, message.Contents,
                    message.CREATE_DATE, message.Send_Date, message.Message_Guid, message.Message_Type, message.Hidden, message.UserIdMELVILIA,
                    message.PackageId, message.IsOais);
                doc.AddresseeList = CreateAddressees(addressees.Where(x => x.Message_Id == message.Id), receipts);
                // Each file row becomes a new FileOut, and the result replaces the document's file
                // list.
                doc.AttachedFileList = files.Where(x => x.Message_Id == message.Id).Select(x => new FileOut(x)).ToList();
                // The return value is ignored. Here and in UpdateAddrsAndReceipts it is called
                // right after AddresseeList is replaced.
                doc.GetAddresseeCount();
                Data.Add(doc);
            }

            // Counts ОАИС documents whose SendDate has the same date part as DateTime.Today;
            // documents without SendDate are skipped. A document sent at 23:59 the day before is
            // not counted.
            SendedOaisDocsCount = Data.Count(x => x.IsOais && x.SendDate.HasValue && x.SendDate.Value.Date == DateTime.Today);
        }

        /// <summary>
        /// Перечитывает адресатов документа и их квитанции из БД ИПО
        /// </summary>
        public void UpdateAddrsAndReceipts(DocOut doc)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var ids = new[] { doc.Id };
                // Rebuilds the addressee list for this one id from fresh queries; AttachedFileList
                // and the other fields keep their loaded values.
                doc.AddresseeList = CreateAddressees(Out_Addressee_Repository.SelectByMessagesIds(db, ids), In_Receipt_Repository.SelectByMessagesIds(db, ids, false));
                doc.GetAddresseeCount();
            }
        }

        /// <summary>
        /// Признак скрытия документа в списке после его смены в папке
        /// </summary>
        public void UpdateHiddenInBaseDataList(int id, bool hidden)
        {
            // An id that is not in Data is ignored. Only the in-memory flag changes, and nothing
            // is written to the database.
            var doc = Data.FirstOrDefault(x => x.Id == id);
            if (doc != null)
                doc.Hidden = hidden;
        }

        private static List<Addressee> CreateAddressees(IEnumerable<Out_Addressee> outAddressees, List<In_Receipt_ViewModel> receipts)
        {
            var result = new List<Addressee>();
            foreach (var outAddr in outAddressees)
            {
                var addressee = new Addressee(outAddr);
                // Receipts are matched by addressee id, so each addressee gets only its own.
                // GetAckResult is called after they are added.
                addressee.ReceiptList.AddRange(receipts.Where(x => x.Addressee_Id == outAddr.Id).Select(x => new Receipt_ViewModel(x)));
                addressee.GetAckResult();
                result.Add(addressee);
            }
            return result;
        }

        #endregion Методы
    }
}
