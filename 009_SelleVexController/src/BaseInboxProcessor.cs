/*
 * Interprets incoming exchange packages. It checks whether a package is addressed to the current
 * organization, classifies acknowledgement receipts into a MessageStatus, builds note and
 * registration-number text from that status, records failed receipts, and finds matching send
 * records. The helpers are protected, and several of them take the status returned by
 * GetReceiptFromOrg as input. IsSentToUs and the note builders read the shared
 * SharedSettings.Current, and IsSentToUs may also write to it.
 */
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.MelviliaDatabase;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SelleVex.GeneralViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarbeVio;

namespace SelleVex.Controller
{
    public abstract class BaseInboxProcessor<T> where T : new()
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, and a static field in a generic class exists once
        /// per closed type. Each T therefore gets its own single instance, created on the first
        /// read of Instance.
        /// </summary>
        private static readonly Lazy<T> lazy = new Lazy<T>(() => new T());
        public static T Instance => lazy.Value;
        protected BaseInboxProcessor()
        {
        }
        /// <summary>
        /// Returns false with a null reason when the package, its To block or To.IdAbonent is
        /// missing. A non-null reasonStr therefore only appears for a real mismatch.
        /// </summary>
        protected bool IsSentToUs(IncomePackage package, bool isDoc, out string reasonStr)
        {
            var isSentToUs = false;
            reasonStr = null;
            if (package?.To != null && !string.IsNullOrEmpty(package.To.IdAbonent))
            {
                // The current abonent id is resolved from the organization id on first need and
                // cached in shared settings, so later calls skip the dictionary lookup.
                if (string.IsNullOrEmpty(SharedSettings.Current.CurrentIdAbonent))
                    SharedSettings.Current.CurrentIdAbonent = DictionaryLogic.FindIdAbonentByOrg(SharedSettings.Current.CurrentOrganizationId);
                isSentToUs = package.To.IdAbonent.EqualsIgnoreCase(SharedSettings.Current.CurrentIdAbonent);
                if (!isSentToUs)
                {
                    var tmpRStr = isDoc ? "Документ не адресован" : "Квитанция не адресована";
                    reasonStr = $"{tmpRStr} текущей организации: идентификатор текущей организации ({SharedSettings.Current.CurrentIdAbonent}) не совпадает со значением реквизита 'to.idAbonent' ({package.To.IdAbonent}).";
                }
            }
            return isSentToUs;
        }
        /// <summary>
        /// Only delivery and registration acks are classified; any other ack type stays _1_Unknown.
        /// Dispatcher receipts check the "disconnected" text first, then the addressee-org regex.
        /// Non-dispatcher receipts from the "АРМ СМДО" system map to _300_DeliveredToArm whatever
        /// their error codes. For example, a registration ack whose results have codes [3, 2] has
        /// no 0, but does have a 2, so it yields _415_Refused.
        /// </summary>
        protected MessageStatus GetReceiptFromOrg(IncomePackage package)
        {
            var receiptType = MessageStatus._1_Unknown;
            if (package.Body.Envelop.Body.Acknowledgement.Ack_type == AckType.AboutDelivery ||
                package.Body.Envelop.Body.Acknowledgement.Ack_type == AckType.AboutRegistration)
            {
                if (package.Body.Envelop.Header.Sender.Id.EqualsIgnoreCase("SMDO_DISPATCHER"))
                {
                    if (package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => x.Value.ContainsIgnoreCase("отключен от")))
                    {
                        receiptType = MessageStatus._221_SentToAddresseeErrorDisconnected;
                    }
                    else
                    {
                        if (package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => RegexContainer.GetAddresseeOrgRegex.IsMatch(x.Value)))
                        {
                            // One result with ErrorCode 0 is enough to count as success, even if
                            // other results in the same ack carry errors.
                            receiptType = package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => x.ErrorCode == 0) ? MessageStatus._215_SentToAddressee : MessageStatus._220_SentToAddresseeError;
                        }
                        else
                        {
                            receiptType = package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => x.ErrorCode == 0) ? MessageStatus._205_DeliveredToDispatcher : MessageStatus._200_DeliveredToDispatcherError;
                        }
                    }
                }
                else
                {
                    if (package.Body.Envelop.Header.Sender.System.EqualsIgnoreCase("АРМ СМДО"))
                    {
                        receiptType = MessageStatus._300_DeliveredToArm;
                    }
                    else
                    {
                        switch (package.Body.Envelop.Body.Acknowledgement.Ack_type)
                        {
                            case AckType.AboutDelivery:
                                receiptType = package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => x.ErrorCode == 0) ? MessageStatus._405_DeliveredToAddressee : MessageStatus._400_DeliveredToAddresseeError;
                                break;
                            case AckType.AboutRegistration:
                                if (package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => x.ErrorCode == 0))
                                {
                                    receiptType = MessageStatus._420_Registered;
                                }
                                else
                                {
                                    receiptType = package.Body.Envelop.Body.Acknowledgement.AckResult.Any(x => x.ErrorCode == 1 || x.ErrorCode == 2) ? MessageStatus._415_Refused : MessageStatus._410_RefusedError;
                                }
                                break;
                        }
                    }
                }
            }
            return receiptType;
        }
        protected string GetAddresseeOrg(IncomePackage package)
        {
            string destination;
            // A package coming from ROUTER is attributed to "ROUTER" itself rather than to the
            // envelope sender id.
            if (package.From.IdAbonent.EqualsIgnoreCase("ROUTER"))
                destination = "ROUTER";
            else
                destination = package.Body.Envelop.Header.Sender.Id;
            return destination;
        }
        /// <summary>
        /// Ids containing a hyphen are looked up among real NCES organizations and replaced by
        /// their smdoCode, giving null when none matches. Ids without a hyphen are returned
        /// unchanged.
        /// </summary>
        protected string GetCorrectOrgId(string sourceAddrOrg)
        {
            string correctOrgId = null;
            if (sourceAddrOrg.ContainsIgnoreCase("-"))
            {
                var findOrg = DictionaryLogic.NcesOrganizationsList.FirstOrDefault(x => x.organization != null && x.organization.id.Equals(sourceAddrOrg, StringComparison.OrdinalIgnoreCase) && x.IsReal == true);
                if (findOrg != null)
                    correctOrgId = findOrg.smdoCode;
            }
            else
            {
                correctOrgId = sourceAddrOrg;
            }
            return correctOrgId;
        }
        /// <summary>
        /// Adds one line per ack result above the existing note, so the new entries appear first.
        /// Status names ending in "Error" select the format that includes ErrorCode. With an empty
        /// ack list the result is just originalNote turned into a string, and a null originalNote
        /// becomes an empty string.
        /// </summary>
        protected string CreateNote(object originalNote, MessageStatus receiptType, DateTime creationDate, List<InAckResult30> acks, string senderOrg)
        {
            var note = string.Empty;
            foreach (var ack in acks)
            {
                note += receiptType.ToString().EndsWith("Error")
                            ? $"<{SharedSettings.Current.UserId}СМДО, {creationDate}, {receiptType.GetDescriptionV2()} ({senderOrg}) {ack.ErrorCode}, {ack.Value}/>{Environment.NewLine}"
                            : $"<{SharedSettings.Current.UserId}СМДО, {creationDate}, {receiptType.GetDescriptionV2()}, ({senderOrg}) {ack.Value}/>{Environment.NewLine}";
            }
            note += originalNote;
            return note;
        }
        protected string CreateNote(object originalNote, MessageStatus receiptType, DateTime creationDate, string routerAnswer)
        {
            // Same layout as the per-ack variant, but with a single entry carrying the router's
            // answer instead of ack results.
            var note = $"<{SharedSettings.Current.UserId}СМДО, {creationDate}, {receiptType.GetDescriptionV2()}, {routerAnswer}/>{Environment.NewLine}{originalNote}";
            return note;
        }
        protected object CreateRegNumber(object originalRegNumber, object originalRegDate, Out_Addressee addresseeFromMelviliaDatabase, MessageStatus receiptType, DateTime creationDate, string errorcodes, string incNumber, string incDate, out object regDate)
        {
            var regNum = originalRegNumber;
            regDate = originalRegDate;
            // With no addressee record and an existing registration date, the stored number is
            // kept as it is.
            if (addresseeFromMelviliaDatabase == null && !Convert.IsDBNull(originalRegDate)) return regNum;
            // Enum values are compared by their underlying order, so the number is rewritten only
            // when the new status is greater than the stored Smdo_Status. An equal or lower status
            // leaves both outputs unchanged.
            if (addresseeFromMelviliaDatabase != null && !(addresseeFromMelviliaDatabase.Smdo_Status < receiptType)) return regNum;
            if (receiptType == MessageStatus._420_Registered)
            {
                // A registration without an incoming number still gets visible text, and regDate
                // is taken from incDate through GetDateTime with creationDate.
                regNum = string.IsNullOrEmpty(incNumber) ? "номер не указан" : incNumber;
                regDate = incDate.GetDateTime(creationDate);
            }
            else
            {
                // For example, with status _400_DeliveredToAddresseeError and errorcodes "5", the
                // result is its description followed by "5, " and the creation date.
                regNum = receiptType.ToString().EndsWith("Error")
                            ? $"{receiptType.GetDescriptionV2()} {errorcodes}, {creationDate}"
                            : $"{receiptType.GetDescriptionV2()} {creationDate}";
            }
            return regNum;
        }

        protected void ProcessInvalidReceipt(IncomePackage package, string reason, Guid usrReqServId)
        {
            // Envelope parts are read null-conditionally, because invalid receipts may lack them.
            // The error code falls back to package.Body.Code when there is no ack result.
            var error = package.Body.Envelop?.Body?.Acknowledgement?.AckResult?.FirstOrDefault();
            var errorCode = error != null ? error.ErrorCode : Convert.ToInt32(package.Body.Code);
            var controlledEvent = new In_Receipt
            {
                AckMessageGuid = package.Body.Envelop?.Body?.Acknowledgement?.Msg_id,
                SENDER_ID = package.Body.Envelop?.Header?.Sender?.Id ?? package.From.OrgId,
                SENDER_NAME = package.Body.Envelop?.Header?.Sender?.Name ?? package.From.Name,
                SENDER_ID_ABONENT = package.From?.IdAbonent ?? package.From.IdAbonent,
                REG_NUMBER = package.Body.Envelop?.Body?.Acknowledgement?.RegNumber?.Value,
                REGDATE = package.Body.Envelop?.Body?.Acknowledgement?.RegNumber?.RegDate.GetDateTimeNullable(),
                ERROR_CODE = errorCode,
                ACK_RESULT = package.Body.Envelop?.Body?.Acknowledgement?.AckResult?.FirstOrDefault()?.Value,
                REASON = reason,
                IsFailed = true,
                DateSent = package.DateSentTs,
            };
            // Text from "версия ТК" onward is cut off and line breaks are removed. Any exception
            // here is swallowed, so the untrimmed reason set above is kept.
            if (!string.IsNullOrEmpty(reason)) {
                try {
                    if (reason.ContainsIgnoreCase("версия ТК")) {
                        var ind = reason.IndexOf("версия ТК", StringComparison.OrdinalIgnoreCase);
                        controlledEvent.REASON = reason.Substring(0, ind)?.Replace("\r\n", "")?.Trim();
                    }
                }
                catch (Exception) {}
            }
            // The user-request link below reads controlledEvent.Id after this insert, so the
            // insert has to come first.
            In_Receipt_Repository.Insert(controlledEvent, package.Id, package.ParentId);
            using (var ctx = new MelviliaDatabaseContext()) {
                // Only the first user request with the given ServiceId is updated. If none exists,
                // nothing is saved.
                var usrRequest = ctx.UserRequests.FirstOrDefault(x => x.ServiceId == usrReqServId);
                if (usrRequest != null) {
                    usrRequest.MelviliaDocumentId = controlledEvent.Id;
                    usrRequest.ACK_MESSAGE_GUID = package.Body?.Envelop?.Body?.Acknowledgement?.Msg_id;
                    ctx.SaveChanges();
                }
            }
        }
        protected static async Task<int[]> FindRefSendsAsync(MessageStatus receiptType, string messageGuid, string sourceAddrOrg, string regNumber)
        {
            int[] isnRefSendList;
            // Dispatcher-level statuses pass null instead of sourceAddrOrg, so the lookup is not
            // narrowed to one addressee organization.
            if (receiptType == MessageStatus._200_DeliveredToDispatcherError || receiptType == MessageStatus._205_DeliveredToDispatcher)
            {
                isnRefSendList = await SqlQueriesCustom.GetAddrIsnListAsync(regNumber, messageGuid, null);
            }
            else
            {
                isnRefSendList = await SqlQueriesCustom.GetAddrIsnListAsync(regNumber, messageGuid, sourceAddrOrg);
            }
            return isnRefSendList;
        }
    }
}
