/*
 * Holds one user request record immutably: the constructor copies its fourteen arguments into
 * getter-only properties, and ToString reduces the object to the name of its request kind.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    public sealed class UserRequest_ViewModel
    {
        /// <summary>
        /// Some parameter names differ from their targets: messageGuig sets MessageGuid and
        /// errorCode sets ResponseCode. Assignment order also differs from parameter order, so
        /// callers must follow the parameter list.
        /// </summary>
        public UserRequest_ViewModel(int id, int? melviliaDocId, RequestKind requestType, string messageGuig,
                                      string packageId, int? melviliaFileId, string attachmentId, RequestStatus isError,
                                      string errorCode, string errorText, int userIdMelvilia, DateTime requestDate,
                                      string confirmId, string senderId)
        {
            Id = id;
            MelviliaDocId = melviliaDocId;
            MelviliaFileId = melviliaFileId;
            RequestType = requestType;
            RequestDate = requestDate;
            AttachmentId = attachmentId;
            MessageGuid = messageGuig;
            PackageId = packageId;
            ConfirmId = confirmId;
            IsError = isError;
            ResponseCode = errorCode;
            ErrorText = errorText;
            UserIdMelvilia = userIdMelvilia;
            SenderId = senderId;
        }
        public int Id { get; }
        /// <summary>
        /// Both Melvilia ids are nullable, so a request may carry neither, either or both.
        /// </summary>
        public int? MelviliaDocId { get; }
        public RequestKind RequestType { get; }
        public string MessageGuid { get; }
        public string PackageId { get; }
        public int? MelviliaFileId { get; }
        public string AttachmentId { get; }
        public RequestStatus IsError { get; } = RequestStatus.Unknown;
        public string ResponseCode { get; }
        public string ErrorText { get; }
        public int UserIdMelvilia { get; }
        public DateTime RequestDate { get; }
        public string ConfirmId { get; }
        public string SenderId { get; }
        /// <summary>
        /// Only the enum member name of RequestType is returned, so no ids or status appear in text
        /// built from an instance.
        /// </summary>
        public override string ToString()
        {
            return RequestType.ToString();
        }
    }
}
