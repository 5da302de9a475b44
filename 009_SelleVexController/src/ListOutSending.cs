/*
 * Holds the outgoing messages that are being sent. RefreshAsync replaces Data with the
 * repository's selection for TrackedDateOut. Update passes the Ids already in Data to the
 * repository and appends whatever it returns.
 */
using SelleVex.GeneralViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    public sealed class ListOutSending : BaseDataList<ListOutSending, DocOutSending>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabase.MelviliaDatabaseContext db)
        {
            Data.Clear();

            Data = await Out_Message_Repository.SelectMessagesForOutSending(db, TrackedDateOut);
        }

        /// <summary>
        /// Метод обновляет дату и состояние статуса документов на отправку.
        /// </summary>
        public void Update()
        {
            List<DocOutSending> updatedMessages = Out_Message_Repository.SelectMessagesForOutSendingToUpdate(Data.Select(x => x.Id).ToList(), TrackedDateOut);
            // A null result leaves Data unchanged.
            if (updatedMessages != null)
            {
                foreach (var message in updatedMessages)
                {
                    Data.Add(message);
                }
            }
        }

        #endregion Методы
    }
}
