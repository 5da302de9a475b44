/*
 * Rebuilds Data as the incoming documents awaiting registration. Messages are loaded for
 * TrackedDateIn, outgoing receipts for TrackedDateOut, and viewed marks for TrackedDateIn, and
 * each kept message becomes a DocIn through ListInNotRegistered.CreateDocIn.
 */
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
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
            // Keeps only delivered-and-confirmed messages whose sender ID starts with "AP" or
            // equals "Orgoais", ignoring case; the filter runs during the loop below.
            var inMsgs = allInMsgs.Where(x => x.Status == IncomingDocumentStatus._20_DeliveredAndConfirmed && 
                (x.SENDER_ID.StartsWithIgnoreCase("AP") || x.SENDER_ID.EqualsIgnoreCase("Orgoais")));

            foreach (var inMsg in inMsgs)
                Data.Add(ListInNotRegistered.CreateDocIn(inMsg, outRecs, viewedList));
        }

        #endregion Методы
    }
}
