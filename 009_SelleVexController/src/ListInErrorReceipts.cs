/*
 * Holds failed incoming receipts for TrackedDateIn. RefreshAsync reloads the whole list, and
 * UpdateAddrsAndReceipts refreshes or drops a single entry in place from БД ИПО.
 */
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Сбойные входящие квитанции за отслеживаемый период (папка 9)
    /// </summary>
    public sealed class ListInErrorReceipts : BaseDataList<ListInErrorReceipts, In_Receipt_Error_ViewModel>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            Data = await In_Receipt_Repository.GetAsync(db, TrackedDateIn, true);
        }

        /// <summary>
        /// Перечитывает квитанцию из БД ИПО: обработанная повторно без ошибок уходит из списка
        /// </summary>
        public void UpdateAddrsAndReceipts(In_Receipt_Error_ViewModel item)
        {
            // An item that is not in Data (index -1) is ignored, and no database query is made.
            var index = Data.FindIndex(x => x.Id == item.Id);
            if (index < 0) return;

            using (var db = new MelviliaDatabaseContext())
            {
                // Reads without change tracking and matches only a receipt still marked IsFailed.
                // If the receipt is gone or no longer failed, the entry leaves the list; otherwise
                // it is replaced by a new view model.
                var receipt = db.In_Receipts.AsNoTracking().FirstOrDefault(x => x.Id == item.Id && x.IsFailed);
                if (receipt == null)
                    Data.RemoveAt(index);
                else
                    Data[index] = new In_Receipt_Error_ViewModel(receipt);
            }
        }

        #endregion Методы
    }
}
