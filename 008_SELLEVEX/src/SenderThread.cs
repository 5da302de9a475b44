/*
 * Background singleton that uploads the documents whose requests the router has accepted: for each
 * outgoing message of the current user in a sending state it takes the files and signatures from the
 * SED, sends them to the router package, confirms the package and marks the message sent. A pause
 * request of the user stops the document before its next file. Progress goes out through the static
 * events the "sending" folder listens to. IsWorking is true only while a pass runs, so the exit
 * dialog waits for the current pass before the loop is cancelled. The loop starts only when the
 * licence check passes, as the receiving task's does.
 */
using SylaVia;
using SelleVex.Controller;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SELLEVEX
{
    /// <summary>
    /// IsInitialized, IsWorking and TokenSource come from BaseWorkThread; the Lazy below builds the
    /// single instance on the first access to Instance.
    /// </summary>
    internal sealed class SenderThread : BaseWorkThread
    {
        #region /// С Т А Т И Ч Е С К И Е ///
        private static readonly Lazy<SenderThread> lazy =
            new Lazy<SenderThread>(() => new SenderThread());

        public static SenderThread Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Идёт отправка файла документа <see cref="DocId"/>
        /// </summary>
        public static bool IsSendingFileNow { get; private set; }

        /// <summary>
        /// Идёт отправка документа <see cref="DocId"/>
        /// </summary>
        public static bool IsSendingDocNow { get; private set; }

        /// <summary>
        /// Id (Out_Message) отправляемого документа
        /// </summary>
        public static int DocId { get; private set; }

        /// <summary>
        /// These are plain delegate fields, not events: assigning one with = replaces any earlier
        /// subscriber. They are invoked on the worker thread, not the UI thread.
        /// </summary>
        public static Action UploadDocStarted;
        public static Action UploadDocEnded;
        public static Action UploadFileStarted;
        public static Action UploadFileEnded;
        /// <summary>
        /// Receives the Out_Message Id whose status or progress has just changed.
        /// </summary>
        public static Action<int> DocStatusChanged;
        #endregion

        /// <summary>
        /// Пауза между проходами, секунд
        /// </summary>
        private const int PassIntervalSec = 5;

        public override void Initialize()
        {
            // Calls after a successful start do nothing; a failed licence check leaves
            // IsInitialized false, so a later call checks again.
            if (IsInitialized)
                return;

            // Как и приём пакетов (PackageReceiverTask), отправка запускается только при действующей лицензии
            Melvilia_Licence_VM lic = Melvilia_Licence_Repository.ReadLicence();
            // CheckLicense returns an error text, and any non-empty text stops the start; a
            // missing licence record passes null for both key and expiry.
            if (!string.IsNullOrEmpty(LicenseChecker.CheckLicense(lic?.Key, lic?.ExpiredTs, SharedSettings.Current.CurrentOrganizationId)))
                return;

            TokenSource = new CancellationTokenSource();
            // The loop runs on the thread pool with the token taken here, so cancelling
            // TokenSource ends it at the next check, between messages or during the pause.
            Task.Run(() => DoWorkAsync(TokenSource.Token));
            IsInitialized = true;
        }

        private async Task DoWorkAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                // IsWorking covers the pass only, not the pause after it, so seeing it go false
                // means the current pass has finished.
                IsWorking = true;
                try
                {
                    await SendAcceptedMessagesAsync(ct);
                }
                catch (Exception ex)
                {
                    // Every exception of a pass is logged here and the loop continues with the
                    // next pass.
                    SenderLogger.Instance.Write("Отправка документов: " + ex.GetAllMessagesInString(), nameof(DoWorkAsync));
                }
                finally
                {
                    IsWorking = false;
                }

                // Sleeps in one-second steps, so cancellation is noticed within about a second
                // rather than after the full interval of PassIntervalSec.
                for (int i = 0; i < PassIntervalSec && !ct.IsCancellationRequested; i++)
                    Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Один проход: все документы пользователя с принятыми маршрутизатором заявками
        /// </summary>
        public async Task SendAcceptedMessagesAsync(CancellationToken ct)
        {
            List<Out_Message> messages = Out_Message_Repository.Select_Actual_User_Messages_List();
            if (messages.Count == 0)
                return;

            // Settings are read once per pass and shared by every message in it.
            StoredSettings ss = OpsInDb.Main.GetSS(nameof(SendAcceptedMessagesAsync));
            foreach (Out_Message message in messages)
            {
                if (ct.IsCancellationRequested)
                    break;

                // A pause requested before the document started is applied without sending
                // anything.
                if (message.Status == OutMessageStatus.ЗапросНаОстановОтправДокум)
                {
                    StopByUser(message);
                    continue;
                }

                // Messages are sent one at a time; SendMessageAsync catches its own failures, so
                // one failing document does not stop the others.
                await SendMessageAsync(message, ss, ct);
            }
        }

        private async Task SendMessageAsync(Out_Message message, StoredSettings ss, CancellationToken ct)
        {
            SenderLogger.Instance.Write($"Отправка документа №{message.Regnum} от {message.Docdate.ToShortDateString()} (packageId: {message.PackageId})", nameof(SendMessageAsync));

            // DocId and the flag are set before UploadDocStarted fires, so handlers already see
            // the new document.
            DocId = message.Id;
            IsSendingDocNow = true;
            UploadDocStarted?.Invoke();
            // The temporary folder is restored before sending and cleared in finally, whatever the
            // outcome.
            RCSender.RestoreTempSendOaisFolder();
            try
            {
                Out_Message_Repository.SetStatus(message, OutMessageStatus.ИдетОтправДокум);
                DocStatusChanged?.Invoke(message.Id);

                EdRcOut rc = await Hatiko.CurrentProvider.GetEdRcOutAsync(message.Rc_Isn);
                // Throwing here leads to the catch below, which sets the error status given by
                // HandleError.
                if (rc == null) throw new Exception("Не удалось получить rc из СЭД");

                List<Out_File> files = Out_File_Repository.SelectFilesByMessageId(message.Id);
                // A document with no files is treated as an error, not as an empty success.
                if (files.Count == 0)
                    throw new NoFileInMelviliaException(ErrorCode.FILE_NOT_FOUND);

                foreach (Out_File file in files)
                {
                    // Cancellation in the middle of a document returns without a final status, so
                    // the message keeps the in-progress status set above; finally still clears the
                    // flags.
                    if (ct.IsCancellationRequested)
                        return;

                    // The status is read again from the database before each file, because the
                    // user can ask for a pause while this loop runs; a message that is no longer
                    // found is not treated as paused.
                    if (Out_Message_Repository.SelectById(message.Id)?.Status == OutMessageStatus.ЗапросНаОстановОтправДокум)
                    {
                        StopByUser(message);
                        return;
                    }

                    IsSendingFileNow = true;
                    UploadFileStarted?.Invoke();
                    try
                    {
                        await SendFileWithEdsAsync(message, file, rc, ss);
                    }
                    finally
                    {
                        // Cleared in finally, so the file indicator is turned off even when the
                        // send throws.
                        IsSendingFileNow = false;
                        UploadFileEnded?.Invoke();
                    }

                    // Progress counts whole files and advances only after a file and its
                    // signatures have been sent.
                    Out_Message_Repository.IncrementProgress(message);
                    DocStatusChanged?.Invoke(message.Id);
                }

                SenderLogger.Instance.Write($"Отправка заявки подтверждения пакета для документа №{message.Regnum} от {message.Docdate.ToShortDateString()}", nameof(SendMessageAsync));
                // confirmUrl is only text for the stored request record; ConfirmPackageSend makes
                // the actual call.
                string confirmUrl = "GET api/receiver/1.0.0/org/SMDO~1.0.0/package/" + message.PackageId + "/send";
                // The package is confirmed only after every file has gone out; the request and the
                // answer are stored as a user request record whether or not it succeeded.
                bool confirmResult = RCSender.ConfirmPackageSend(message.PackageId, out string responseCode, out string answer);
                UserRequestRepository.Insert(new UserRequest(message, responseCode, answer,
                    new UserRequestData(RequestDataTypeKind.Запрос, false, confirmUrl, confirmUrl),
                    new UserRequestData(RequestDataTypeKind.Ответ, false, responseCode + answer, confirmUrl),
                    confirmResult, message.PackageId, DateTime.Now));

                if (!confirmResult)
                    throw new SendPacketException(string.IsNullOrEmpty(responseCode) ? "601" : responseCode, answer, ErrorCode.CONFIRM_PACKET_EXCEPTION);

                // The send date is written before the final status is set.
                Out_Message_Repository.SetSendDate(message, DateTime.Now);
                Out_Message_Repository.SetStatus(message, OutMessageStatus.ДокумУспешнОтправл);
                SenderLogger.Instance.Write($"Документ №{message.Regnum} от {message.Docdate.ToShortDateString()} отправлен (packageId: {message.PackageId})", nameof(SendMessageAsync));
            }
            catch (Exception error)
            {
                // HandleError turns the exception into the message text, note, log line, error
                // code and status that are then stored; the note is written to the SED.
                RCSender.HandleError(error, message, false, out string outMessageMessage, out string noteMessage, out string logMessage,
                    out string dialogMessage, out string errorCode, out OutMessageStatus status);
                Out_Message_Repository.SetStatus(message, status, outMessageMessage, errorCode);
                SenderLogger.Instance.Write(logMessage, nameof(SendMessageAsync));
                await SaveNoteAsync(message, noteMessage);
            }
            finally
            {
                // Runs on success, on error and on early return, so listeners always get
                // UploadDocEnded and a last status refresh.
                IsSendingDocNow = false;
                UploadDocEnded?.Invoke();
                DocStatusChanged?.Invoke(message.Id);
                RCSender.ClearTempSendOaisFolder();
            }
        }

        /// <summary>
        /// Файл (если ещё не отправлен) и его неотправленные ЭЦП
        /// </summary>
        private static async Task SendFileWithEdsAsync(Out_Message message, Out_File file, EdRcOut rc, StoredSettings ss)
        {
            SenderLogger.Instance.Write($"Отправка файла: {file.Name} (ISN: {file.Isn_Ref_File}) для документа №{message.Regnum} от {message.Docdate.ToShortDateString()}", nameof(SendFileWithEdsAsync));

            // The attachment id ties the signatures sent below to this file inside the package.
            string attachId = await RCSender.GetFileAttachmentIdAsync(file, message.PackageId, rc, ss);
            await SaveNoteAsync(message, $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: запрос на добавление файла {file.Name} (ISN: [{file.Isn_Ref_File}], packageId: {message.PackageId}); принят марш. (attachId: {attachId})/>");

            Out_Eds[] edses = Out_Eds_Repository.SelectEdsesByFileId(file.Id);
            if (edses.Length == 0)
                throw new NoEdsInMelviliaException(file.Name, ErrorCode.EDS_NOT_FOUND);

            // Only signatures not yet marked successful are sent, so sending the document again
            // repeats only those.
            List<Out_Eds> edsToSend = edses.Where(x => x.SentStatus != SentStatusKind.Успешно).ToList();
            if (edsToSend.Count == 0)
                return;

            string signInJson = await RCSender.GetSignInJsonAsync(rc, edsToSend, file.Isn_Ref_File);
            bool sendEdsResult = RCSender.SendEds(signInJson, message.PackageId, attachId, ss, out string responseAnswer, out string httpCode, out string url, out string errorText);
            // Every signature in the batch gets the same status, success or error, because they
            // all go in one request.
            Out_Eds_Repository.SetEdsesStatus(edsToSend, sendEdsResult ? SentStatusKind.Успешно : SentStatusKind.Ошибочно);

            // An empty HTTP code is stored as "601", and an empty answer is replaced by the error
            // text.
            UserRequestRepository.Insert(new UserRequest(message, file, string.IsNullOrEmpty(httpCode) ? "601" : httpCode, errorText,
                new UserRequestData(RequestDataTypeKind.Запрос, false, signInJson, url),
                new UserRequestData(RequestDataTypeKind.Ответ, false, string.IsNullOrEmpty(responseAnswer) ? errorText : responseAnswer, url),
                sendEdsResult, message.PackageId, DateTime.Now));

            if (!sendEdsResult)
                throw new EdsSendException(string.IsNullOrEmpty(httpCode) ? "601" : httpCode, errorText, file.Name, attachId, ErrorCode.SEND_EDS);

            // This second note is written only when the signatures were sent here; a file whose
            // signatures had all been sent earlier gets only the first note.
            await SaveNoteAsync(message, $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: запрос на добавление ЭЦП к файлу {file.Name} (packageId: {message.PackageId}, attachId: {attachId}); принят марш./>");
        }

        private static void StopByUser(Out_Message message)
        {
            // Only the status is changed and listeners notified; sending stops because the callers
            // continue or return right after this call.
            Out_Message_Repository.SetStatus(message, OutMessageStatus.ОтправДокумОстановПользов);
            SenderLogger.Instance.Write($"Документ №{message.Regnum} от {message.Docdate.ToShortDateString()}: отправка остановлена пользователем (packageId: {message.PackageId})", nameof(StopByUser));
            DocStatusChanged?.Invoke(message.Id);
        }

        /// <summary>
        /// Примечание адресатам документа в СЭД; ошибки только в журнал
        /// </summary>
        private static async Task SaveNoteAsync(Out_Message message, string noteMessage)
        {
            // A null or empty note means there is nothing to record in the SED.
            if (string.IsNullOrEmpty(noteMessage))
                return;

            try
            {
                // Problems reported as texts and any exception are only logged, so a failed note
                // never changes the message status.
                foreach (string error in await RCSender.SaveInfoToSedAsync(message.Rc_Isn, noteMessage, DateTime.Now, message))
                    SenderLogger.Instance.Write($"Документ №{message.Regnum}: {error}", nameof(SaveNoteAsync));
            }
            catch (Exception ex)
            {
                SenderLogger.Instance.Write($"Документ №{message.Regnum}: {ex.GetAllMessagesInString()}", nameof(SaveNoteAsync));
            }
        }
    }
}
