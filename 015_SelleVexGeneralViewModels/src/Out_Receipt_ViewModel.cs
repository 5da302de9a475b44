/*
 * Carries one outgoing receipt record as an immutable object whose constructor sets every
 * getter-only property once.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    public sealed class Out_Receipt_ViewModel
    {
        /// <summary>
        /// packageId, orderNum and parentId come last in that order; the two ids are both strings,
        /// so swapping them still compiles, and only orderNum's position separates them.
        /// </summary>
        public Out_Receipt_ViewModel(int id, int message_Id, string receiptGuid, MessageStatus smdo_Status, DateTime dateSent, short errorcode,
                                     string ack_Result, SentStatusKind sentStatus, string packageId, byte orderNum, string parentId)
        {
            Id = id;
            Message_Id = message_Id;
            ReceiptGuid = receiptGuid;
            Smdo_Status = smdo_Status;
            DateSent = dateSent;
            Errorcode = errorcode;
            Ack_Result = ack_Result;
            SentStatus = sentStatus;
            PackageId = packageId;
            ParentId = parentId;
            Ordernum = orderNum;
        }
        public int Id { get; }
        public int Message_Id { get; }
        public string ReceiptGuid { get; }
        public MessageStatus Smdo_Status { get; }
        public DateTime DateSent { get; }
        /// <summary>
        /// Errorcode is a short and Ordernum a byte, so they hold at most 32767 and 255
        /// respectively.
        /// </summary>
        public short Errorcode { get; }
        public string Ack_Result { get; }
        public SentStatusKind SentStatus { get; }
        public string PackageId { get; }
        public string ParentId { get; }
        public byte Ordernum { get; }
    }
}
