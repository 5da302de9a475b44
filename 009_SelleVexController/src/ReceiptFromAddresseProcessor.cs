/*
 * Handles one incoming receipt package for a document sent earlier. ProcessAsync calls
 * ProcessReceiptAsync, which returns a failure reason or null. ProcessAsync turns any exception
 * except OutOfMemoryException into such a reason, stores a failed receipt through
 * ProcessInvalidReceipt, and then confirms the package. ProcessReceiptAsync checks the
 * acknowledgement and finds the outgoing message and its addressee rows. It updates the REF_SEND
 * marks first, then the addressee states, then inserts one receipt row per addressee and links the
 * last inserted id to the user request found by usrReqServId. With isRepeat set, neither the
 * failed record nor the confirmation is made again.
 */
using GarbeVio;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Разбор входящих квитанций по отправленным документам: состояние адресатов в БД ИПО и отметка отправки (REF_SEND) в СЭД;
    /// квитанция, которую нельзя отнести к документу, сохраняется как сбойная
    /// </summary>
    public sealed class ReceiptFromAddresseProcessor : BaseInboxProcessor<ReceiptFromAddresseProcessor>
    {
        /// <summary>
        /// Разбор квитанции и подтверждение получения пакета
        /// </summary>
        /// <param name="usrReqServId">Запрос получения пакета в БД ИПО</param>
        /// <param name="isRepeat">Повторная обработка сбойной квитанции: пакет уже подтверждён, новой сбойной записи не создаётся</param>
        /// <returns>Квитанция обработана без ошибок</returns>
        public async Task<bool> ProcessAsync(IncomePackage package, string json, Guid usrReqServId, bool isRepeat = false)
        {
            // Body and Envelop are read null-conditionally because a package without them is still
            // logged here; ProcessReceiptAsync reports that case as a reason.
            ReceiverLogger.Instance.Write($"Разбор пакета {package.Id} с квитанцией msg_id: {package.Body?.Envelop?.Msg_Id}", nameof(ProcessAsync));

            string reason;
            // OutOfMemoryException is rethrown so that it is not treated as a receipt error, which
            // would confirm the package and store a failed record.
            try
            {
                reason = await ProcessReceiptAsync(package, usrReqServId);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure becomes the reason text, so the package is still confirmed
                // below and the receipt is kept as a failed record.
                reason = ex.GetRootMessage();
            }

            if (reason != null)
            {
                ReceiverLogger.Instance.Write($"Пакет {package.Id}: сбойная квитанция - {reason}", nameof(ProcessAsync));
                if (!isRepeat)
                    ProcessInvalidReceipt(package, reason, usrReqServId);
            }

            // Confirmation does not depend on reason: a receipt that cannot be processed is stored
            // as failed rather than left unconfirmed.
            if (!isRepeat)
                await PackageProcessor.ConfirmAsync(package, null, package.Body?.Envelop?.Msg_Id);

            // True only when ProcessReceiptAsync returned null without throwing.
            return reason == null;
        }

        /// <returns>Причина, по которой квитанция не обработана; null - обработана</returns>
        private async Task<string> ProcessReceiptAsync(IncomePackage package, Guid usrReqServId)
        {
            var envelop = package.Body?.Envelop;
            var ack = envelop?.Body?.Acknowledgement;
            // When there is no acknowledgement, package.Body.Message is used as the reason if it
            // has one.
            if (ack == null)
                return package.Body?.Message ?? "В пакете нет квитанции.";

            if (!IsSentToUs(package, false, out string reason))
                return reason ?? "Не указан адресат квитанции (to.idAbonent).";

            var receiptType = GetReceiptFromOrg(package);
            // Unknown receipt types are rejected before any database lookup.
            if (receiptType == MessageStatus._1_Unknown)
                return $"Тип квитанции {ack.Ack_type} не обрабатывается.";

            // Looks up by the acknowledged msg_id first; the ParentId lookup is tried only when
            // that fails and ParentId is not empty.
            var outMessage = Out_Message_Repository.Select(ack.Msg_id, false)
                             ?? (string.IsNullOrEmpty(package.ParentId) ? null : Out_Message_Repository.SelectByParentId(package.ParentId, false));
            if (outMessage == null)
                return $"Не найден исходящий документ (msg_id: {ack.Msg_id}, packageId: {package.ParentId}).";

            var sourceAddrOrg = GetAddresseeOrg(package);
            // For receipts from the dispatcher or router, null is passed instead of an
            // organisation id when selecting addressees.
            var isFromDispatcher = sourceAddrOrg.EqualsIgnoreCase(CONSTS.CONST_DISPATCHER_ID) || sourceAddrOrg.EqualsIgnoreCase(CONSTS.CONST_ROUTER_NAME);
            var addresseeOrg = isFromDispatcher ? null : GetCorrectOrgId(sourceAddrOrg);
            var addressees = Out_Addressee_Repository.Select(outMessage.Id, addresseeOrg, package.From.IdAbonent, receiptType, package.ParentId);
            // When no addressee row matches, the method returns before anything is written.
            if (addressees.Length == 0)
                return $"Не найден адресат {sourceAddrOrg} исходящего документа №{outMessage.Regnum} (msg_id: {ack.Msg_id}).";

            var creationDate = envelop.DtStamp.GetDateTime(package.DateInTs);
            // For example, error codes 12 and 40 give "12, 40"; with no AckResult the text is
            // empty.
            var errorcodes = string.Join(", ", ack.AckResult?.Select(x => x.ErrorCode) ?? Enumerable.Empty<int>());
            var incNumber = ack.IncNumber?.Value;
            // Null when the receipt has no incoming number or it has no registration date.
            var incDate = ack.IncNumber?.RegDate?.ToString("yyyy-MM-dd");

            #region Отметка отправки в СЭД (до смены состояния адресатов: номер пишется только при продвижении состояния)
            // Failures in this block are only logged, so the addressee states below are still
            // updated even if the REF_SEND marks were not.
            try
            {
                var isnRefSendList = await FindRefSendsAsync(receiptType, ack.Msg_id, addresseeOrg, outMessage.Regnum);
                foreach (var addr in await SqlQueriesCustom.GetAddrListAsync(isnRefSendList))
                {
                    // Null when no loaded addressee shares this IsnRefSend; CreateRegNumber
                    // receives it as is.
                    var addressee = addressees.FirstOrDefault(x => x.Isn_Ref_Send == addr.IsnRefSend);
                    // The note is built from the acknowledgement results when there are any, and
                    // from the receipt type description otherwise.
                    var note = ack.AckResult != null && ack.AckResult.Count > 0
                        ? CreateNote(addr.Note, receiptType, creationDate, ack.AckResult, sourceAddrOrg)
                        : CreateNote(addr.Note, receiptType, creationDate, receiptType.GetDescriptionV2());
                    var regNumber = CreateRegNumber(addr.RegN, addr.RegDate, addressee, receiptType, creationDate, errorcodes, incNumber, incDate, out object regDate);
                    // Only the note, registration number and date are new; the other REF_SEND
                    // fields are passed back with the values read in addr.
                    await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(outMessage.Rc_Isn, addr.IsnRefSend, addr.IsnContact, addr.SendDate, addr.SendPerson,
                        addr.IsnDelivery, note, Convert.ToString(regNumber), EdConvert.ToDateTime_N(regDate), 0);
                }
            }
            catch (Exception ex)
            {
                ReceiverLogger.Instance.Write($"Квитанция {envelop.Msg_Id}: отметка отправки в СЭД не изменена - {ex.GetRootMessage()}", nameof(ProcessReceiptAsync));
            }
            #endregion

            #region Состояние адресатов в БД ИПО
            // Registered receipts store the incoming number, or the text "номер не указан" when it
            // is empty, plus incDate converted with creationDate as the argument. All other types
            // update the status by Isn_Ref_Send.
            if (receiptType == MessageStatus._420_Registered)
                Out_Addressee_Repository.Update_SmdoStatusRegistration(addressees.Select(x => x.Id), receiptType,
                    string.IsNullOrEmpty(incNumber) ? "номер не указан" : incNumber, incDate.GetDateTime(creationDate));
            else
                Out_Addressee_Repository.Update_SmdoStatus(addressees.Select(x => x.Isn_Ref_Send).ToArray(), outMessage.Id, receiptType);
            // The delivery date is set only where it is still null, so a later 405 or 300 receipt
            // keeps the date of the first one.
            if (receiptType == MessageStatus._405_DeliveredToAddressee || receiptType == MessageStatus._300_DeliveredToArm)
                foreach (var addressee in addressees.Where(x => x.Delivery_Date == null))
                    Out_Addressee_Repository.Update_DeliveryDate(addressee.Id, creationDate);

            // Holds the id of the last inserted row. With three addressees, three rows are
            // inserted and only the third id is linked to the user request.
            int receiptId = 0;
            foreach (var addressee in addressees)
            {
                // ERROR_CODE and ACK_RESULT take only the first acknowledgement result; ERROR_CODE
                // is 0 when there is none.
                receiptId = In_Receipt_Repository.Insert(new In_Receipt
                {
                    MESSAGE_ID = outMessage.Id,
                    ADDRESSEE_ID = addressee.Id,
                    RECEIPT_GUID = envelop.Msg_Id,
                    AckMessageGuid = ack.Msg_id,
                    DateSent = package.DateSentTs,
                    ERROR_CODE = ack.AckResult?.FirstOrDefault()?.ErrorCode ?? 0,
                    ACK_RESULT = ack.AckResult?.FirstOrDefault()?.Value,
                    STATUS = receiptType,
                    IsFailed = false,
                    SENDER_ID = envelop.Header.Sender.Id,
                    SENDER_NAME = envelop.Header.Sender.Name,
                    SENDER_ID_ABONENT = package.From.IdAbonent,
                    SENDER_CODE = addressee.Smdo_Code,
                    REG_NUMBER = ack.RegNumber?.Value,
                    REGDATE = ack.RegNumber?.RegDate.GetDateTimeNullable(),
                }, package.Id, package.ParentId);
            }

            using (var ctx = new MelviliaDatabaseContext())
            {
                // If no user request has this service id, nothing is saved and the receipt still
                // counts as processed.
                var usrRequest = ctx.UserRequests.FirstOrDefault(x => x.ServiceId == usrReqServId);
                if (usrRequest != null)
                {
                    usrRequest.MelviliaDocumentId = receiptId;
                    usrRequest.ACK_MESSAGE_GUID = ack.Msg_id;
                    ctx.SaveChanges();
                }
            }
            #endregion

            ReceiverLogger.Instance.Write($"Квитанция {envelop.Msg_Id} ({receiptType.GetDescriptionV2()}) по документу №{outMessage.Regnum}: адресатов {addressees.Length}", nameof(ProcessReceiptAsync));
            // Null tells ProcessAsync that the receipt was processed.
            return null;
        }
    }
}
