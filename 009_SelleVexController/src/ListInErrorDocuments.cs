/*
 * Holds failed incoming packets for the tracked period. RefreshAsync empties Data and then
 * replaces it with what In_Message_Error_Repository.Get returns for TrackedDateIn.
 */
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Сбойные входящие пакеты с документами за отслеживаемый период
    /// </summary>
    public sealed class ListInErrorDocuments : BaseDataList<ListInErrorDocuments, DocInError>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            Data = await In_Message_Error_Repository.Get(db, TrackedDateIn);
        }

        #endregion Методы
    }
}
