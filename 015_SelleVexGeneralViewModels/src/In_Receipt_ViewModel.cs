/*
 * Carries one incoming receipt record as an immutable object: the constructor passes every value
 * into getter-only properties, so nothing changes after construction.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    public sealed class In_Receipt_ViewModel
    {
        /// <summary>
        /// parentId comes before packageId here, the reverse of Out_Receipt_ViewModel's
        /// constructor; both are strings, so swapped arguments still compile.
        /// </summary>
        public In_Receipt_ViewModel(int id, int messageId, int? addresseeId, string receiptGuid, DateTime dateSent,
                                    int errorCode, string ackResult, MessageStatus status, int userIdStream,
                                    string parentId, string packageId)
        {
            Id = id;
            Message_Id = messageId;
            // Addressee_Id may be null, unlike the other numeric ids.
            Addressee_Id = addresseeId;
            Receipt_Guid = receiptGuid;
            DateSent = dateSent;
            ERROR_CODE = errorCode;
            ACK_RESULT = ackResult;
            Status = status;
            UserIdStream = userIdStream;
            ParentId = parentId;
            PackageId = packageId;
        }
        public int Id { get; }
        public int Message_Id { get; }
        public int? Addressee_Id { get; }
        public string Receipt_Guid { get; }
        public DateTime DateSent { get; }
        public int ERROR_CODE { get; }
        public string ACK_RESULT { get; }
        public MessageStatus Status { get; }
        public int UserIdStream { get; }
        public string ParentId { get; }
        public string PackageId { get; }
    }
}
