/*
 * Sends outgoing receipts to the router in two steps: it registers the receipt package, which
 * yields a package id, and then submits that package for processing. Each HTTP exchange is saved
 * as a user request, and the receipt row gets the package id and a sent status. ReceiptSender
 * builds a new receipt envelope, inserts its row and hands the JSON to the shared SendReceipt. The
 * base class resends failed receipts by reading back the package-creation JSON stored under the
 * receipt id, so SendReceipt records that JSON even when registration fails.
 */
using GarbeVio;
using Newtonsoft.Json;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.jalneLio;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;

namespace SelleVex.Controller
{
    /// <summary>
    /// Отправка исходящих квитанций в маршрутизатор: регистрация пакета квитанции и отправка его на обработку.
    /// JSON квитанции хранится в запросе пользователя (создание пакета с квитанцией) по id квитанции - для повторной отправки
    /// </summary>
    public class BaseReceiptSender
    {
        /// <summary>
        /// Повторная отправка квитанций, которые не удалось отправить
        /// </summary>
        public void SendNotSendedReciepts()
        {
            // The receipts are read into an array inside the using block, so the context is
            // disposed before any network calls start.
            Out_Receipt_ViewModel[] receipts;
            using (var db = new MelviliaDatabaseContext())
            {
                receipts = Out_Receipt_Repository.SelectNotSended(db);
            }

            foreach (var receipt in receipts)
            {
                // Resending depends on the package-creation request saved by SendReceipt; a
                // receipt without that saved JSON is skipped with no log entry.
                var json = UserRequestRepository.GetRequestDataByOutReceiptId(receipt.Id, RequestKind._200_создание_пакета_с_квитанцией);
                if (string.IsNullOrEmpty(json))
                    continue;

                ReceiverLogger.Instance.Write($"Повторная отправка квитанции {receipt.ReceiptGuid} (id: {receipt.Id})", nameof(SendNotSendedReciepts));
                // The result is ignored here: a failed resend leaves the status НеОтправлена, so
                // the receipt is selected again on the next call.
                SendReceipt(receipt.Id, json, receipt.ParentId, receipt.ReceiptGuid, ReceiverLogger.Instance);
            }
        }

        /// <summary>
        /// Повторная отправка квитанции по входящему документу (по выбору пользователя)
        /// </summary>
        public void RepeatReceiptProcess(DocIn document, int receiptId)
        {
            var json = UserRequestRepository.GetRequestDataByOutReceiptId(receiptId, RequestKind._200_создание_пакета_с_квитанцией);
            if (string.IsNullOrEmpty(json))
                throw new Exception("В БД ИПО не найден пакет квитанции.");

            // Here the parent id and msg_id come from the deserialized package, not from a receipt
            // row as in SendNotSendedReciepts.
            var receipt = JsonConvert.DeserializeObject<OutPackage>(json);
            TraceLogger.Instance.Write($"Повторная отправка квитанции {receipt.PackageContent?.Envelop?.msg_id} к документу №{document.RegNumber} от {document.Regdate?.ToShortDateString()}", nameof(RepeatReceiptProcess));

            // SendReceipt returns false both when registration yields no package id and when the
            // processing submission fails; either case becomes an exception for the caller.
            if (!SendReceipt(receiptId, json, receipt.ParentId, receipt.PackageContent?.Envelop?.msg_id, TraceLogger.Instance))
                throw new Exception("Квитанция не принята маршрутизатором.");
        }

        /// <summary>
        /// Регистрация пакета квитанции в маршрутизаторе и отправка его на обработку; запросы - в БД ИПО, статус отправки - в квитанции
        /// </summary>
        protected static bool SendReceipt(int receiptId, string json, string parentId, string receiptGuid, IEdLogger logger)
        {
            var senderId = SharedSettings.Current.CurrentOrganizationId;
            var registration = HttpContext.SendReceiptToRouterNew(json);
            string packageId = null;
            // packageId stays null unless registration completed and the response JSON carries a
            // PackageId; this null is what marks the receipt as not accepted.
            if (registration.Completed)
                packageId = JsonConvert.DeserializeObject<OutPackage>(registration.ResponseJson)?.PackageId;

            // The registration exchange is recorded before the outcome is checked, including the
            // full request JSON, so a failed receipt still has data for a later resend.
            UserRequestRepository.Insert_Ack(receiptId, packageId, registration.RequestUrl, json, registration.RequestUrl, registration.ResponseJson,
                registration.ResponseCode, null, RequestKind._200_создание_пакета_с_квитанцией, parentId, receiptGuid, senderId);

            // Without a package id there is nothing to submit, so the processing request is
            // skipped and the receipt is marked НеОтправлена.
            if (string.IsNullOrEmpty(packageId))
            {
                logger.Write($"Квитанция {receiptGuid} не принята маршрутизатором: {(int)registration.ResponseCode} {registration.ResponseJson} {registration.Exception?.Message}", nameof(SendReceipt));
                Out_Receipt_Repository.UpdateSentStatus(receiptId, SentStatusKind.НеОтправлена);
                return false;
            }

            // The package id is saved before the processing call, so it stays on the receipt even
            // if that call fails.
            Out_Receipt_Repository.UpdatePackageId(receiptId, packageId);

            var send = HttpContext.SendReceiptToRouterForProcessingAsyncNew(packageId);
            UserRequestRepository.Insert_Ack(receiptId, packageId, send.RequestUrl, send.RequestJson, send.RequestUrl, send.ResponseJson,
                send.ResponseCode, null, RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор, parentId, receiptGuid, senderId);

            // Успешно is set only when the processing request completed; a registered but
            // unsubmitted receipt gets НеОтправлена.
            Out_Receipt_Repository.UpdateSentStatus(receiptId, send.Completed ? SentStatusKind.Успешно : SentStatusKind.НеОтправлена);
            logger.Write(send.Completed
                ? $"Квитанция {receiptGuid} отправлена (packageId: {packageId})"
                : $"Квитанция {receiptGuid} (packageId: {packageId}) не отправлена на обработку: {(int)send.ResponseCode} {send.ResponseJson}", nameof(SendReceipt));
            return send.Completed;
        }
    }

    /// <summary>
    /// Формирование и отправка квитанции абоненту-отправителю входящего документа
    /// </summary>
    public sealed class ReceiptSender : BaseReceiptSender
    {
        /// <summary>
        /// This is the package addressee, which is kept apart from the senderCode written into the
        /// envelope.
        /// </summary>
        private readonly string _idAbonent;

        /// <param name="idAbonent">Абонент СМДО, которому отправляется квитанция (отправитель документа)</param>
        public ReceiptSender(string idAbonent)
        {
            _idAbonent = idAbonent;
        }

        /// <summary>
        /// Квитанция по входящему документу: пакет с конвертом-квитанцией, запись в БД ИПО, отправка в маршрутизатор
        /// </summary>
        /// <param name="receiveDate">Дата получения документа</param>
        /// <param name="messageId">Id входящего документа в БД ИПО</param>
        /// <param name="senderCode">Код СМДО отправителя документа (получатель квитанции)</param>
        /// <param name="msgGuid">msg_id документа, на который формируется квитанция</param>
        /// <param name="regNumber">Исходящий номер документа</param>
        /// <param name="incNumber">Входящий номер регистрации в СЭД</param>
        /// <param name="packageId">Пакет документа (родительский для пакета квитанции)</param>
        public void CreateReceiptStandart(LoggerType loggerType, ReceiptType receiptType, MessageStatus messageStatus, bool isError, DateTime receiveDate,
            int messageId, byte ordernum, short errorCode, string senderCode, string senderName, string msgGuid, string regNumber, DateTime? regDate,
            string ackResult, string incNumber, DateTime? incDate, string packageId)
        {
            var logger = GetLogger(loggerType);
            var creationDate = DateTime.Now;
            var receiptGuid = Guid.NewGuid().ToString();
            // An explicit ackResult takes priority; when it is null, the text is the description
            // of messageStatus.
            var ackText = ackResult ?? messageStatus.GetDescriptionV2();

            // packageId of the incoming document becomes the parent of the receipt package, and
            // SendReceipt receives the same value as parentId.
            var package = new OutPackage(creationDate, packageId)
            {
                HeaderId = "SMDO~1.0.0",
                PackageContent = new PackageContent
                {
                    Envelop = new Envelop30(creationDate, receiptGuid, $"Квитанция {receiptType.GetDescriptionV2()}", SharedSettings.Current.CurrentOrganizationName,
                        senderCode, senderName, msgGuid, receiptType, errorCode, regNumber, regDate, ackText, incNumber, incDate)
                }
            };
            package.Adressates.Add(new OutDocumentAdressate(_idAbonent, senderName));
            var json = JsonConvert.SerializeObject(package);

            // The row is created with status Создана before sending, and its id keys the stored
            // requests and every later status update.
            var receipt = new Out_Receipt();
            receipt.FillBy(messageId, ordernum, receiptGuid, creationDate, errorCode, ackText, messageStatus, SentStatusKind.Создана, packageId, null);
            var receiptId = Out_Receipt_Repository.Insert(receipt);

            logger.Write($"Квитанция {receiptType.GetDescriptionV2()}{(isError ? " (ошибка " + errorCode + ")" : "")} на документ №{regNumber}, msg_id: {msgGuid}, " +
                         $"получен {receiveDate}: {receiptGuid}", nameof(CreateReceiptStandart));

            // The send result is ignored; failure shows only through the receipt's status and the
            // log entry.
            SendReceipt(receiptId, json, packageId, receiptGuid, logger);
        }

        private static IEdLogger GetLogger(LoggerType loggerType)
        {
            // Any logger type not matched below falls back to TraceLogger.
            switch (loggerType)
            {
                case LoggerType.usrsnd_log:
                    return UserSenderLogger.Instance;
                case LoggerType.receiv_log:
                    return ReceiverLogger.Instance;
                case LoggerType.in_oais_log:
                    return InOaisLogger.Instance;
                case LoggerType.sender_log:
                    return OutOaisLogger.Instance;
                default:
                    return TraceLogger.Instance;
            }
        }
    }
}
