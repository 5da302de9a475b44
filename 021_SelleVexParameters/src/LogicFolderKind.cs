/*
 * Lists the logical kinds of message folders: general views, then outgoing states (Out_ prefix),
 * incoming states (In_ prefix), a sending state and a refresh marker.
 */
namespace SelleVex.Parameters
{
    #region Класс LogicFolderKind - Вид сообщений в папках
    public enum LogicFolderKind
    {
        All,
        Auto,
        Hidden,

        Out_ToSend,
        Out_AllSent,
        Out_AllSentNotDelivered,
        Out_AllSentDeliveredDispatcher,
        Out_AllSentDeliveredDispatcherError,
        Out_AllSentDeliveredAddressee,
        Out_AllSentDeliveredAddresseeError,
        Out_AllSentRegistered,
        Out_AllSentRefused,

        In_ToRegister,
        In_Registered,
        In_RefusedDelivery,
        In_RefusedRegistration,
        In_ErrorDocuments,
        In_ErrorReceipts,

        /// <summary>
        /// Values are implicit: the Out_ members take 3 to 11 and the In_ members 12 to 17, so
        /// Out_Sending gets 18.
        /// </summary>
        Out_Sending,

        /// <summary>Обновление папок после смены флажков "только мои" / "АП"</summary>
        InProcessing
    }
    #endregion

}
