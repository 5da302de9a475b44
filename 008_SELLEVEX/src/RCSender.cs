/*
 * Sends outgoing registered documents to a message router over HTTP in two flows: an interactive
 * one for documents the user selects, and a background "ОАИС" flow. The background flow first
 * submits registration packages and later uploads files, signatures and a send confirmation for
 * packages the router accepted. For each document, addressees are filtered and split into packs,
 * and one registration package is built per pack in its own temporary folder, serialized to JSON
 * and posted. Outcomes are stored as Out_Message, Out_Addressee, Out_File and Out_Eds rows plus
 * request/response records, and written back to the SED addressee records as notes. The static
 * needUpdate and createdMessagesCount fields are reset by SendSelectedAsync and changed while it
 * calls SendDocumentAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using VellaDor;
using SylaVia;
using GarbeVio;
using SELLEVEX.Logic;
using SelleVex.Controller;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.FormatSmdo.PackageCreator;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Newtonsoft.Json;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
using Task = System.Threading.Tasks.Task;

namespace SELLEVEX
{
    static class RCSender
    {
        #region Public methods
        /// <summary>
        /// Set on the first SendOaisAsync call, so the dev-mode question about enabling the OAIS
        /// flow is asked at most once per process. A "No" answer clears SharedVariables.IsSendOais,
        /// and nothing in this class sets it back.
        /// </summary>
        private static bool isAsked;
        /// <summary>
        /// Set to true at the start of every SendSelectedAsync run, including runs that stop early
        /// on a settings error. It is reset to false only when every selected document ended up in
        /// the not-sent list.
        /// </summary>
        public static bool needUpdate;
        /// <summary>
        /// Number of router packages formed during one SendSelectedAsync run. It is reset to 0
        /// before the loop, and SendDocumentAsync adds a document's standard and SOBR pack counts
        /// only when none of its packs failed. A document whose first pack was accepted but whose
        /// second failed therefore adds nothing.
        /// </summary>
        public static int createdMessagesCount;

        /// <summary>
        /// Manual send entry point. It validates the abonent id and the current organization, then
        /// sends the documents one after another, adds the ISN of each document sent without errors
        /// to the caller's sendedDocIsn list, and ends with a single summary dialog. The sequence
        /// is enumerated up to three times (two Count calls and the loop), so a lazily evaluated
        /// query runs again each time.
        /// </summary>
        public static async Task SendSelectedAsync(IEnumerable<DocOut> documentsForSend, List<int> sendedDocIsn)
        {
            UserSenderLogger.Instance.Write($"Выделено документов для отправки: {documentsForSend.Count()}");

            needUpdate = true;
            // An empty abonent id stops the whole batch before any document is touched, and no
            // summary dialog is shown in that case.
            if (string.IsNullOrEmpty(SharedSettings.Current.CurrentIdAbonent))
            {
                DialogFactory.ShowMessage($"В настройках ИПО отсутствует служебный идентификатор СЭД.");
                return;
            }

            UserSenderLogger.Instance.Write("Отправка - поиск текущей организации в справочнике НЦЭУ - начало");

            // An empty localized name leads to one of two messages. IsOrgExists tells apart an
            // organization that is missing from the dictionary from one that exists but has no
            // Organization element. Both cases abort the run.
            var currentOrganizName = DictionaryOrganization.Instance.GetLocalizedName(SharedSettings.Current.CurrentOrganizationId);

            if (string.IsNullOrEmpty(currentOrganizName))
            {
                if (!DictionaryOrganization.Instance.IsOrgExists(SharedSettings.Current.CurrentOrganizationId))
                {
                    DialogFactory.ShowMessage($"В справочнике организаций НЦЭУ отсутствует организация с кодом СМДО текущей организации ({SharedSettings.Current.CurrentOrganizationId}).");
                }
                else
                {
                    DialogFactory.ShowMessage($"В справочнике организаций НЦЭУ у элемента с кодом СМДО текущей организации ({SharedSettings.Current.CurrentOrganizationId}) отсутствует элемент Organization.");
                }
                return;
            }

            UserSenderLogger.Instance.Write("Отправка - поиск текущей организации в справочнике НЦЭУ - конец");

            var documentsForSendCount = documentsForSend.Count();
            // The settings checks come before this count check. An empty selection with broken
            // settings still shows the settings error, while an empty selection with valid
            // settings returns silently without a summary.
            if (documentsForSendCount == 0) return;

            UserSenderLogger.Instance.Write("Отправка - проверка наличия/создания директорий TEMP/LOGS - начало");

            // подстраховка, если были удалены папки во время работы ИПО
            MelviliaFolderUtils.RestoreAllFolders();

            UserSenderLogger.Instance.Write("Отправка - проверка наличия/создания директорий TEMP/LOGS - конец");

            // The counter is reset here rather than at the top, so runs that abort on a settings
            // error keep the previous run's value.
            createdMessagesCount = 0;

            // Holds "№ regnum от dd.MM.yyyy" entries for documents that were not sent. Entries are
            // added only if not already present, and SendDocumentAsync appends to the same list,
            // so the summary counts distinct texts rather than documents.
            var notSendedDocumentInfoList = new List<string>();

            foreach (var document in documentsForSend)
            {
                UserSenderLogger.Instance.Write($"//////Формирование заявки для документа №{document.RegNum} от {document.DocDate.ToShortDateString()} (ISN: {document.Isn};)");

                // Documents that failed pre-verification (IsCanSend false) are logged with their
                // VerifyErrorsMsg and counted as not sent, without contacting the SED or the
                // router.
                if (!document.IsCanSend)
                {
                    UserSenderLogger.Instance.Write("Заявка не сформирована: " + document.VerifyErrorsMsg);
                    var documentInfo = "№ " + document.RegNum + " от " + document.DocDate.GetString("dd.MM.yyyy");
                    if (!notSendedDocumentInfoList.Contains(documentInfo))
                    {
                        notSendedDocumentInfoList.Add(documentInfo);
                    }
                }
                else
                {
                    UserSenderLogger.Instance.Write("------- Отправка - начало - РК №" + document.RegNum);
                    // Each document is awaited before the next one starts, so documents are sent
                    // strictly one at a time. The isOais argument is false here, so only checked
                    // addressees are used and no mail notice is attached to dialogs.
                    var result = await SendDocumentAsync(false,
                        document, notSendedDocumentInfoList
                    );
                    UserSenderLogger.Instance.Write("------- Отправка - конец - РК №" + document.RegNum);
                    // Only a true result, meaning no pack of this document failed, records the ISN
                    // in the caller's list.
                    if (result)
                        sendedDocIsn.Add(document.Isn);
                }
            }

            // Example: with 3 selected and all 3 listed as not sent, needUpdate becomes false;
            // with 2 of 3 listed, it stays true. Because the list removes duplicates, two failed
            // documents with the same number and date count as one entry here.
            if (documentsForSendCount == notSendedDocumentInfoList.Count)
                needUpdate = false;

            DialogFactory.ShowMessage($"Выбрано документов для отправки: {documentsForSendCount};\r\n" +
                                              $"Сформировано пакетов для отправки: {createdMessagesCount};\r\n" +
                                              $"Не сформировано: {notSendedDocumentInfoList.Count};\r\n" +
                                              $"{string.Join(";\r\n", notSendedDocumentInfoList)}"
            );
        }

        /// <summary>
        /// Background entry point. When IsSendOais is set, it first submits registration requests
        /// for pending documents and then pushes files, signatures and confirmations for requests
        /// the router already accepted, in that order.
        /// </summary>
        public static async Task SendOaisAsync()
        {
            // The question appears only in dev mode and only once. Outside dev mode IsSendOais
            // keeps whatever value it already has.
            if (!isAsked)
            {
                isAsked = true;
                if (AppCommandArgs.IsDevModeEnabled)
                {
                    bool yesOAIS = DialogFactory.ShowDialog("Включить поток отправки оаис?", MelviliaMsgBoxButtonSet.YesNo, MelviliaMsgBoxFlags.Information,
                        new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.EnableAll);
                    if (!yesOAIS)
                        SharedVariables.IsSendOais = false;
                }
            }

            if (SharedVariables.IsSendOais)
            {
                await SendOaisRequestsAsync();
                await SendOaisWithAcceptedRequestAsync();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Second OAIS stage, run for each Out_Message that Select_Actual_User_Messages_List_Oais
        /// returns. It fetches the RC from the SED, marks the message as in progress, uploads each
        /// file and its unsent signatures, and then asks the router to send the package. Success
        /// stores the send date and the ДокумУспешнОтправл status. Any exception is turned by
        /// HandleError into a status, an SED note and a warning dialog. The loop then moves on to
        /// the next message.
        /// </summary>
        private static async Task SendOaisWithAcceptedRequestAsync()
        {
            // The stored settings are read once per run and used for every file and signature
            // upload that follows.
            StoredSettings ss = OpsInDb.Main.GetSS();

            OutOaisLogger.Instance.Write("Отправка документов ОАИС с подтвержденными заявками");

            // Creates the SEND_OAIS subfolder of FolderTemp if it is missing. The finally block
            // below empties and recreates it after each message.
            RestoreTempSendOaisFolder();

            var messages = Out_Message_Repository.Select_Actual_User_Messages_List_Oais();
            OutOaisLogger.Instance.Write($"Отобрано документов: {messages.Count}");

            foreach (Out_Message message in messages)
            {
                OutOaisLogger.Instance.Write("Обработка документа №" + message.Regnum + " от " + message.Docdate.ToShortDateString());
                try
                {
                    OutOaisLogger.Instance.Write("Получение RC из СЭД");
                    EdRcOut rc = await Hatiko.CurrentProvider.GetEdRcOutAsync(message.Rc_Isn);

                    // A missing RC raises a plain Exception. HandleError has no dedicated branch
                    // for it, so it falls into the generic case: status НевозмСформирЗапрос, with
                    // the message text used as the error code.
                    if (rc == null) throw new Exception("Не удалось получить rc из СЭД");

                    // The status is written only when it differs. It remains ИдетОтправДокум while
                    // the message is being processed, until the success or error path replaces it.
                    if (message.Status != OutMessageStatus.ИдетОтправДокум)
                        Out_Message_Repository.SetStatus(message, OutMessageStatus.ИдетОтправДокум, "", "");

                    List<Out_File> files = Out_File_Repository.SelectFilesByMessageId(message.Id);
                    // A message with no local file rows cannot be completed and fails with
                    // NoFileInMelviliaException.
                    if (files.Count == 0)
                        throw new NoFileInMelviliaException(ErrorCode.FILE_NOT_FOUND);

                    foreach (Out_File file in files)
                    {
                        OutOaisLogger.Instance.Write($"Отправка файла: {file.Name} (ISN: {file.Isn_Ref_File}) для документа №{message.Regnum} от {message.Docdate.ToShortDateString()} (ISN: {message.Rc_Isn})");

                        if (AppCommandArgs.IsDevModeEnabled)
                            DialogFactory.ShowDialog("Сейчас будет осуществлена отправка файла " + file.Name + " для документа №" + message.Regnum + " от " + message.Docdate.ToShortDateString(),
                                MelviliaMsgBoxButtonSet.OKCancel, MelviliaMsgBoxFlags.Information, new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.DisableRight);

                        // Files already marked Успешно are not uploaded again; their stored
                        // AttachmentId is reused. A retried message therefore only re-uploads
                        // files that failed before.
                        string attachId = await GetFileAttachmentIdAsync(file, message.PackageId, rc, ss);

                        // The note records the file, the package and the returned attachId.
                        // SaveInfoToSedAsync puts it in front of each addressee's existing SED
                        // note. Per-addressee failures come back as strings and are shown without
                        // stopping the upload.
                        string noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: запрос на добавление файла {file.Name} (ISN: [{file.Isn_Ref_File}], packageId: {message.PackageId}); принят марш. (attachId: {attachId})/>";
                        foreach (string error in await SaveInfoToSedAsync(message.Rc_Isn, noteMessage, DateTime.Now, message))
                            ShowOaisMessages(error, message.Regnum, message.PackageId, message.Docdate.ToShortDateString(), ErrorCode.ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC);

                        OutOaisLogger.Instance.Write($"Отправка ЭЦП к файлу {file.Name} для документа №{message.Regnum} от {message.Docdate.ToShortDateString()}");

                        // Every file must have at least one signature row in the local database,
                        // otherwise NoEdsInMelviliaException aborts the message.
                        Out_Eds[] edses = Out_Eds_Repository.SelectEdsesByFileId(file.Id);
                        if (edses.Length == 0)
                            throw new NoEdsInMelviliaException(file.Name, ErrorCode.EDS_NOT_FOUND);
                        // Only signatures not yet sent successfully are sent again. Example: a
                        // file with 3 signatures, 2 already Успешно, sends 1; if all 3 are
                        // Успешно, the signature step is skipped for that file.
                        List<Out_Eds> edsToSend = edses.Where(x => x.SentStatus != SentStatusKind.Успешно).ToList();
                        if (edsToSend.Count > 0)
                        {
                            if (AppCommandArgs.IsDevModeEnabled)
                                DialogFactory.ShowDialog("Сейчас будет осуществлена отправка эцп к файлу " + file.Name + " для документа №" + message.Regnum + " от " + message.Docdate.ToShortDateString(),
                                    MelviliaMsgBoxButtonSet.OKCancel, MelviliaMsgBoxFlags.Information, new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.DisableRight);

                            // Builds the JSON from signature content read from the SED, after
                            // checking each signature against the hash stored when the package was
                            // registered.
                            string signInJson = await GetSignInJsonAsync(rc, edsToSend, file.Isn_Ref_File);

                            // SendEds does not throw for request or parse failures. It reports the
                            // outcome through its return value and out parameters.
                            bool sendEdsResult = SendEds(signInJson, message.PackageId, attachId, ss, out string responseAnswer, out string httpCode, out string url, out string errorText);

                            // The status of the whole batch is stored before the request record
                            // and before any throw. A failed batch is saved as Ошибочно and is
                            // picked up again by the filter above on the next run.
                            Out_Eds_Repository.SetEdsesStatus(edsToSend, sendEdsResult ? SentStatusKind.Успешно : SentStatusKind.Ошибочно);

                            var requestUserDataEds = new UserRequestData(RequestDataTypeKind.Запрос, false, signInJson, url);
                            // When the router returned no body, the error text is logged as the
                            // response content instead.
                            var responseUserDataEds = new UserRequestData(RequestDataTypeKind.Ответ, false, string.IsNullOrEmpty(responseAnswer) ? errorText : responseAnswer, url);

                            // "601" is used as the stored code whenever the HTTP code is empty.
                            UserRequestRepository.Insert(new UserRequest(message, file, string.IsNullOrEmpty(httpCode) ? "601" : httpCode, errorText, requestUserDataEds,
                                responseUserDataEds, sendEdsResult, message.PackageId, DateTime.Now));

                            // The exception is thrown only after the attempt is recorded.
                            // HandleError then sets the status to ОтправДокумНеВыпол and uses this
                            // response code as the error code.
                            if (!sendEdsResult)
                                throw new EdsSendException(string.IsNullOrEmpty(httpCode) ? "601" : httpCode, errorText, file.Name, attachId, ErrorCode.SEND_EDS);

                            noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: запрос на добавление ЭЦП к файлу {file.Name} (packageId: {message.PackageId}, attachId: {attachId}); принят марш./>";
                            foreach (var error in await SaveInfoToSedAsync(message.Rc_Isn, noteMessage, DateTime.Now, message))
                                ShowOaisMessages(error, message.Regnum, message.PackageId, message.Docdate.ToShortDateString(), ErrorCode.ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC);
                        }
                    }

                    if (AppCommandArgs.IsDevModeEnabled)
                        DialogFactory.ShowDialog("Сейчас будет осуществлена отправка запроса подтверждения отправки для документа №" + message.Regnum + " от " + message.Docdate.ToShortDateString(),
                            MelviliaMsgBoxButtonSet.OKCancel, MelviliaMsgBoxFlags.Information, new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.DisableRight);

                    OutOaisLogger.Instance.Write($"Отправка заявки подтверждения пакета для документа №{message.Regnum} от {message.Docdate}");
                    // Reached only when every file and signature step for the message completed
                    // without throwing. This GET asks the router to send the package.
                    bool confirmResult = ConfirmPackageSend(message.PackageId, out string responseCode, out string answer);
                    // For this GET, the request record stores the request path text in place of a
                    // body, and the same text is used as its URL.
                    var requestUserDataConfirm = new UserRequestData(RequestDataTypeKind.Запрос, false, "GET api/receiver/1.0.0/org/SMDO~1.0.0/package/" + message.PackageId + "/send", "GET api/receiver/1.0.0/org/SMDO~1.0.0/package/" + message.PackageId + "/send");
                    var responseUserDataConfirm = new UserRequestData(RequestDataTypeKind.Ответ, false, responseCode + answer, "GET api/receiver/1.0.0/org/SMDO~1.0.0/package/" + message.PackageId + "/send");

                    UserRequestRepository.Insert(new UserRequest(message, responseCode, answer, requestUserDataConfirm, responseUserDataConfirm, confirmResult, message.PackageId, DateTime.Now));

                    if (!confirmResult)
                        throw new SendPacketException(string.IsNullOrEmpty(responseCode) ? "601" : responseCode, answer, ErrorCode.CONFIRM_PACKET_EXCEPTION);

                    // The send date is written before the final status. Both are written only
                    // after the confirmation succeeded.
                    Out_Message_Repository.SetSendDate(message, DateTime.Now);
                    Out_Message_Repository.SetStatus(message, OutMessageStatus.ДокумУспешнОтправл, "", "");
                }
                catch (Exception error)
                {
                    if (AppCommandArgs.IsDevModeEnabled)
                        DialogFactory.ShowDialog("Получена ошибка типа: " + error.GetType().Name + ", текст:" + error.GetAllMessagesInString(),
                            MelviliaMsgBoxButtonSet.OKCancel, MelviliaMsgBoxFlags.Information, new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.DisableRight);

                    // HandleError fills all texts and picks the status. Only file, signature and
                    // confirmation send failures give ОтправДокумНеВыпол; every other exception
                    // gives НевозмСформирЗапрос.
                    HandleError(error, message, true, out string outMessageMessage, out string noteMessage, out string logMessage, out string dialogMessage,
                        out string errorCode, out OutMessageStatus status);
                    Out_Message_Repository.SetStatus(message, status, outMessageMessage, errorCode);

                    Out_Addressee[] addressees = Out_Addressee_Repository.Select(message.Id, null);

                    // The error note goes to every addressee of the message. For exceptions
                    // HandleError does not recognize, the note is empty, so each addressee keeps
                    // its previous note text while the send date is set to now.
                    foreach (string error1 in await SaveInfoToSedAsync(message.Rc_Isn, noteMessage, DateTime.Now, message))
                    {
                        ShowOaisMessages(error1, message.Regnum, message.PackageId, message.Docdate.ToShortDateString(), ErrorCode.ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC);
                    }
                    // Exceptions that carry an IErrorType supply their own code for the notice;
                    // all others use NOT_SPECIFIED.
                    var code = (error as IErrorType)?.ErrCode ?? ErrorCode.NOT_SPECIFIED;
                    ShowOaisMessages(dialogMessage, message.Regnum, message.PackageId, message.Docdate.ToShortDateString(), code);
                }
                finally
                {
                    // Runs after both success and failure, so unloaded files never carry over to
                    // the next message.
                    ClearTempSendOaisFolder();
                }
            }
        }

        /// <summary>
        /// First OAIS stage. It refreshes the shared ListOutToSendOais list through a short-lived
        /// database context, and then for each listed document builds addressee packs, checks the
        /// message type and sends the packs. A failure in one document is shown as a warning and
        /// the loop continues with the next one.
        /// </summary>
        private static async Task SendOaisRequestsAsync()
        {
            OutOaisLogger.Instance.Write("Отправка запросов ОАИС");

            using (var db = new MelviliaDatabaseContext(null))
            {
                db.Faster();

                // The refresh happens inside the using block so the context is disposed right
                // after it. The list's Data is read only afterwards.
                await ListOutToSendOais.Instance.RefreshAsync(db);
            }

            var documentsForSend = ListOutToSendOais.Instance.Data;
            OutOaisLogger.Instance.Write($"Отобрано документов: {documentsForSend.Count}");

            foreach (var document in documentsForSend)
            {
                OutOaisLogger.Instance.Write("Формирование заявки для документа №" + document.RegNum + " от " + document.DocDate.ToShortDateString());
                try
                {
                    if (AppCommandArgs.IsDevModeEnabled)
                        DialogFactory.ShowDialog("Сейчас будет осуществлена отправка пакета заявки для документа №" + document.RegNum + " от " + document.DocDate.ToShortDateString(),
                            MelviliaMsgBoxButtonSet.OKCancel, MelviliaMsgBoxFlags.Information, new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.DisableRight);

                    OutOaisLogger.Instance.Write("Получение адресатов");
                    // With isOais true, every addressee is used regardless of IsChecked, and forSo
                    // false leaves out the "org25018" addressee when the SOBR license is present.
                    // An empty result throws, which lands in this document's catch block.
                    var addrsPacks = GetAddrsPacks(document, true, false, false);

                    OutOaisLogger.Instance.Write($"Сформировано пакетов адресатов(по 100) - {addrsPacks.Count}");
                    OutOaisLogger.Instance.Write("Проверка типа сообщения");
                    await CheckMessageTypeAsync(document.Isn, document.Type);

                    await GetAddrsForOaisAsync(addrsPacks, document);
                }
                catch (Exception error)
                {
                    if (AppCommandArgs.IsDevModeEnabled)
                    {
                        DialogFactory.ShowDialog("Документ №" + document.RegNum + " - " + document.DocDate.ToShortDateString() + ":\r\nВозникла ошибка при отправке: \r\n" + error.GetAllMessagesInString(),
                            MelviliaMsgBoxButtonSet.OKCancel, MelviliaMsgBoxFlags.Information, new NoticeInfo(ErrorCode.NOT_SPECIFIED, "", "", null, PacketKind.Out), MelviliaMsgBoxButtonsState.DisableRight);
                    }
                    // Exceptions without their own error code are reported under SEND_PACKET.
                    var code = (error as IErrorType)?.ErrCode ?? ErrorCode.SEND_PACKET;
                    ShowOaisMessages(error.GetAllMessagesInString(), document.RegNum, "", document.DocDate.ToShortDateString(), code);
                }
            }

        }

        /// <summary>
        /// Sends one OAIS registration package per addressee pack. For each pack it creates a
        /// temporary folder, builds the package, adds the expansion zone when licensed, serializes
        /// it, renames the files on disk, posts it and records the outcome. An exception from any
        /// step leaves this method, and the remaining packs of the document are not sent.
        /// </summary>
        private static async Task GetAddrsForOaisAsync(List<List<Addressee>> addrsPacks, DocOut document)
        {
            foreach (var addrPack in addrsPacks)
            {
                // The pack number in the log is its 1-based position in the list.
                OutOaisLogger.Instance.Write($"Отправка {addrsPacks.IndexOf(addrPack) + 1} пакета адресатов");
                var pathToPacketFolder = CreatePacketFolder(out Guid guid);

                OutOaisLogger.Instance.Write("Путь для выгрузки данных пакета - " + pathToPacketFolder);
                OutOaisLogger.Instance.Write("Создание пакета");

                // The same GUID names both the temporary folder and the package. The last argument
                // (true) marks the package as built for the OAIS flow.
                var createParams = new OutPackageCreatorParams(addrPack, guid, document, pathToPacketFolder, AliasFileHelper.ShouldSendAlias, true);

                OutPackage packet = await OutPackageCreator.CreateRegistrationPackageAsync(createParams, false);
                // The expansion zone is added only with the OAIS_MPR or OAIS_PLUS license.
                // GetExpansionZoneAsync throws when the RC has no OAIS message type with a code of
                // 10 or more.
                if (LicenseChecker.Contains_OAIS_MPR || LicenseChecker.Contains_OAIS_PLUS)
                    packet.PackageContent.Envelop.Body.Expansion = await GetExpansionZoneAsync(document.Isn);

                // The JSON is produced before the files are renamed. The rename only touches files
                // on disk, and the package object is not changed by it.
                string jsonPacket = JsonConvert.SerializeObject(packet);

                var parameters = new Dictionary<RequestBuilderParameterType, string>
                {
                    { RequestBuilderParameterType.RegistrationTokenContent ,  jsonPacket}
                };

                if (document.FileCount != 0)
                {
                    OutOaisLogger.Instance.Write("Обработка файлов перед отправкой");
                    await ProcessFilesBeforeSendAsync(true, packet, pathToPacketFolder, document.Type);
                }

                OutOaisLogger.Instance.Write("Отправка пакета");

                // SendRegistrationPacket catches all exceptions. On failure, answer keeps any raw
                // response text, and error holds the exception.
                if (SendRegistrationPacket(parameters, out string answer, out OutPackage parsedAnswer, out string responseCode, out string url, out Exception error))
                {
                    OutOaisLogger.Instance.Write("Пакет отправлен успешно. PackageId - " + packet.PackageId);

                    // The parsed answer's file list is replaced with a copy of the built package's
                    // files. The stored Out_File and Out_Eds rows therefore describe exactly what
                    // was packaged.
                    parsedAnswer.Files = new List<FileWithEdsModel>(packet.Files);

                    // In this OAIS stage only accepted registrations create local rows. A rejected
                    // pack leaves only SED notes and a warning.
                    await SaveInfoToMelviliaDbAsync(document, parsedAnswer, document.Isn, addrPack, true, responseCode, jsonPacket, answer, "", url, true);

                    // The note and the SED send date both use the package's dtstamp rather than
                    // the current time.
                    string noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {packet.PackageContent.Envelop.dtstamp.GetDateTime(default)}, заявка: отправлена на марш. (Msg_id {packet.PackageContent.Envelop.msg_id}); принята марш. ({packet.PackageId})/>";
                    foreach (var error1 in await SaveInfoToSedAsync(document.Isn, noteMessage, packet.PackageContent.Envelop.dtstamp.GetDateTime(default), addrPack))
                        ShowOaisMessages(error1, document.RegNum, "", document.DocDate.ToShortDateString(), ErrorCode.ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC);
                }
                else
                {
                    // A raw response, when present, is passed to ErrorsParser. When there is none,
                    // all exception messages are used, including transport errors where nothing
                    // came back.
                    var errorAnswer = string.IsNullOrEmpty(answer) ? error.GetAllMessagesInString() : ErrorsParser.GetError(answer);

                    string noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {packet.PackageContent.Envelop.dtstamp.GetDateTime(default)}," +
                                         $"заявка: отправлена на марш. (Msg_id {packet.PackageContent.Envelop.msg_id}) не принята марш. ({responseCode}/{errorAnswer})/>";
                    // A null send date is passed for rejected packs, so the SED addressee gets the
                    // rejection note but no send date.
                    foreach (var error1 in await SaveInfoToSedAsync(document.Isn, noteMessage, null, addrPack))
                        ShowOaisMessages(error1, document.RegNum, "", document.DocDate.ToShortDateString(), ErrorCode.ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC);

                    var code = (error as IErrorType)?.ErrCode ?? ErrorCode.SEND_PACKET;
                    ShowOaisMessages(errorAnswer, document.RegNum, "", document.DocDate.ToShortDateString(), code);
                }

                // The temporary folder is deleted recursively after each pack, whether the router
                // accepted it or not.
                Directory.Delete(pathToPacketFolder, true);
            }
        }

        /// <summary>
        /// Creates a fresh "_{guid}" folder under FolderTemp and hands the GUID back. Callers use
        /// the same GUID as the package identifier, so the folder and the package can be matched.
        /// </summary>
        private static string CreatePacketFolder(out Guid guid)
        {
            guid = Guid.NewGuid();
            var tempPath = Path.Combine(SharedSettings.FolderTemp, $"_{guid}");
            Directory.CreateDirectory(tempPath);

            return tempPath;
        }

        /// <summary>
        /// Builds the OAIS expansion zone from the RC's message-type code. Example: a matching
        /// rubric ending in "-7" is ignored; one ending in "-12" gives FillForGtk(12). When no
        /// rubric gives 10 or more, GetDocKindException with GET_OAIS_DOC_KIND is thrown.
        /// </summary>
        private static async Task<Expansion30> GetExpansionZoneAsync(int rcIsn)
        {
            var code = await GetDocKindCodeAsync(rcIsn);
            if (!code.HasValue || code.Value < 10)
                throw new GetDocKindException(
                    $"В РК в реквизите «Рубр.» из вершины «ОАИС_Типы сообщений» не выбран тип сообщения АП с кодом 10 и более",
                    ErrorCode.GET_OAIS_DOC_KIND
                );

            var expansion = new Expansion30();
            expansion.FillForGtk(code.Value);

            return expansion;
        }

        /// <summary>
        /// Builds the SOBR expansion zone from four things: the answer-form codes taken from "ФО_"
        /// rubrics, the text of the attached "Результат рассмотрения обращения.txt", the Base64 of
        /// that file's first signature if it has one, and the case number from DataExtractorSO.
        /// </summary>
        public static async Task<OutExpansionForSobr> GetExpansionZoneForSobrAsync(DocOut doc)
        {
            var answerFormsCodes = await GetAnswerFormsCodesAsync(doc.Isn);
            if (answerFormsCodes == null)
                throw new GetDocKindException("Не найдена рубрика формы ответа", ErrorCode.SED_SO_AF_NOT_FILLED);

            // The attachment is found by exact, case-sensitive file name.
            var rro = doc.AttachedFileList.FirstOrDefault(x => x.Name == "Результат рассмотрения обращения.txt");

            // The file is unloaded into the system temporary folder, read as text and deleted at
            // once, so no copy is left behind.
            string rroFilePath = await Hatiko.CurrentProvider.UnloadFileAsync(doc.Isn, rro.IsnRefFile, Path.GetTempPath(), true);
            string rroText = File.ReadAllText(rroFilePath);
            File.Delete(rroFilePath);

            string rroEds = null;
            // Only the first signature of the file goes into the expansion zone, and only when the
            // file has any.
            if (rro.Edses.Any())
                rroEds = Convert.ToBase64String(rro.Edses.First()?.Data);

            var caseNumber = await DataExtractorSO.GetCaseNumV2Async(doc.Isn);

            OutExpansionForSobr expansion = new OutExpansionForSobr();
            expansion.FillForSobr(answerFormsCodes, rroText, doc.RegNum, rroEds, caseNumber);
            return expansion;
        }

        /// <summary>
        /// Finds the OAIS rubric vertex by name, loads the document kinds under it, and walks the
        /// RC's rubrics in order. The first rubric that matches a kind's Identifier and whose
        /// number after the last '-' is at least 10 gives the result. Example: for kinds "A-3" and
        /// "A-15" present in that order on the RC, 3 is skipped and 15 is returned. A suffix that
        /// does not parse becomes 0 and is skipped. Null means no match.
        /// </summary>
        private static async Task<int?> GetDocKindCodeAsync(int rcIsn)
        {
            int? result = null;

            var vertexIsn = await SqlQueriesCustom.SelectDocKindIsnByNameFromRubricsAsync("ОАИС_Типы сообщений");
            // A missing vertex is an error here rather than a null result, because without it no
            // kind can match.
            if (!vertexIsn.HasValue)
                throw new Exception("Ошибка поиска вершины типа документов ОАИС в СЭД");

            var docKindModelsFromSed = await SqlQueriesCustom.GetDocKindListByISN_HIGH_NODEAsync(vertexIsn);
            var rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rcIsn);
            foreach (var rubric in rubrics)
            {
                var docKind = docKindModelsFromSed.FirstOrDefault(x => x.Identifier == rubric.Index);
                if (docKind != null)
                {
                    int.TryParse(docKind.Identifier.Split('-').LastOrDefault(), out var code);
                    if (code < 10)
                        continue;

                    result = code;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Collects answer-form codes from rubric indexes that start with "ФО_" (case-insensitive),
        /// trims them, strips the 3-character prefix and joins them with commas. Example: "ФО_1"
        /// and "фо_2 " give "1,2". Indexes with leading spaces fail the first filter. With no
        /// matching rubric the result is an empty string.
        /// </summary>
        private static async Task<string> GetAnswerFormsCodesAsync(int rcIsn)
        {
            var resList = new List<string>();
            var rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rcIsn);

            var items = rubrics.Where(x => x.Index.StartsWithIgnoreCase("ФО_")).ToArray();
            foreach (var item in items)
            {
                var nm = item.Index.Trim();
                if (nm.StartsWithIgnoreCase("ФО_"))
                {
                    resList.Add(nm.Substring(3));
                }
            }

            return string.Join(",", resList);
        }

        /// <summary>
        /// Posts the registration package and parses the reply as OutPackage. It returns false
        /// instead of throwing. On any failure, including a reply that does not parse, responseCode
        /// and url are emptied, while any raw answer text is kept for error parsing.
        /// </summary>
        private static bool SendRegistrationPacket(Dictionary<RequestBuilderParameterType, string> parameters, out string answer, out OutPackage parsedAnswer,
            out string responseCode, out string url, out Exception error)
        {
            answer = string.Empty;
            error = null;

            try
            {
                StoredSettings ss = OpsInDb.Main.GetSS();
                answer = HttpContext.SendRequest(RequestType.Пакет_регистрации, parameters, ss, out responseCode, out url);
                parsedAnswer = JsonConvert.DeserializeObject<OutPackage>(answer);

                return true;
            }
            catch (Exception e)
            {
                if (string.IsNullOrEmpty(answer))
                    answer = string.Empty;
                responseCode = string.Empty;
                url = string.Empty;
                error = e;

                parsedAnswer = null;
                return false;
            }
        }

        /// <summary>
        /// Forms and sends every pack of one document. A check-in keyed by the document ISN makes
        /// sure only one user forms its request at a time, and the finally block releases it. It
        /// returns true only if no pack failed; failures add the document to
        /// notSendedDocumentInfoList and are reported in a dialog.
        /// </summary>
        public static async Task<bool> SendDocumentAsync(bool isOais, DocOut document, List<string> notSendedDocumentInfoList)
        {
            // The SendMail flag is set only in the OAIS flow. It decides whether the error dialogs
            // below carry a NoticeInfo.
            MelviliaMsgBoxFlags messageFlags = isOais
                ? MelviliaMsgBoxFlags.SendMail
                : MelviliaMsgBoxFlags.None;

            string documentInfo = string.Empty;
            string currentMsgId = string.Empty;
            string pathToPacketFolder = string.Empty;

            // When another check-in exists, the document is reported and skipped without adding a
            // check-in. This early return is outside the try block, so the finally block does not
            // remove the other user's check-in. The list entry here is document.ToString(), not
            // the "№ … от …" text used elsewhere.
            if (!Checkin_Repository.CheckCheckIn(CheckinOperationType.отправка_документа,
                    CheckinTargetType.ISN_документа, document.Isn, out string errorText))
            {
                DialogFactory.ShowMessage($"Заявка на отправку документа {document} от {document.DocDate.ToShortDateString()} уже формируется другим пользователем.",
                    MelviliaMsgBoxFlags.SendMail);
                notSendedDocumentInfoList.Add(document.ToString());
                return false;
            }

            Checkin_Repository.AddCheckin(CheckinOperationType.отправка_документа, CheckinTargetType.ISN_документа,
                document.Isn);
            try
            {
                StoredSettings ss = OpsInDb.Main.GetSS();

                documentInfo = "№ " + document.RegNum + " от " + document.DocDate.GetString("dd.MM.yyyy");
                UserSenderLogger.Instance.Write("Получение RC из СЭД");

                // Removes addressees whose SED records already have a send date from
                // document.AddresseeList. The returned flag lets GetAddrsPacks report "already
                // sent" instead of "none selected".
                bool isAddressesChanged = await CheckAddresseeAsync(document);

                UserSenderLogger.Instance.Write("Получение адресатов");

                // формирование пакетов адресатов СОИБ
                var addrsPacksStd = new List<List<Addressee>>();
                // ADDRESSES_NOT_SELECTED is swallowed separately for each set, so a document whose
                // only addressee is the SOBR one still goes ahead. Any other exception, such as
                // ADDRESSES_ALREADY_SENT or NO_REACT, reaches the CustomException handler below.
                try
                {
                    addrsPacksStd = GetAddrsPacks(document, isOais, isAddressesChanged, false);
                }
                catch (CustomException ce) when (ce.ErrCode == ErrorCode.ADDRESSES_NOT_SELECTED) { }
                catch { throw; }

                // формирование пакетов адресатов СОБР
                var addrsPacksSbr = new List<List<Addressee>>();
                try
                {
                    // Without the SOBR license this set is always empty, and the resulting
                    // ADDRESSES_NOT_SELECTED is swallowed.
                    addrsPacksSbr = GetAddrsPacks(document, isOais, isAddressesChanged, true);
                }
                catch (CustomException ce) when (ce.ErrCode == ErrorCode.ADDRESSES_NOT_SELECTED) { }
                catch { throw; }

                // The "none selected" error is raised only when both sets came back empty.
                if (addrsPacksStd.Count == 0 && addrsPacksSbr.Count == 0)
                    throw new CustomException("Не выбрано ни одного адресата.", ErrorCode.ADDRESSES_NOT_SELECTED);


                // The logged count covers only the standard packs.
                UserSenderLogger.Instance.Write($"Сформировано пакетов адресатов(по 100) - {addrsPacksStd.Count}");

                UserSenderLogger.Instance.Write("Проверка типа сообщения");

                // The message-type rules are checked once per document, after the addressees are
                // known and before any package is built.
                await CheckMessageTypeAsync(document.Isn, document.Type);

                var isHaveErrors = false;

                // The error flag is passed in and returned, so a failure in the standard packs
                // keeps it true through the SOBR packs. Both sets are still sent.
                if (addrsPacksStd.Count > 0)
                    isHaveErrors = await SendPackAsync(pathToPacketFolder, addrsPacksStd, document, isOais, false, isHaveErrors,
                        ss, documentInfo, notSendedDocumentInfoList, messageFlags);

                if (addrsPacksSbr.Count > 0)
                    isHaveErrors = await SendPackAsync(pathToPacketFolder, addrsPacksSbr, document, isOais, true, isHaveErrors,
                        ss, documentInfo, notSendedDocumentInfoList, messageFlags);


                // Packs count toward the summary only when the document had no failed pack at all.
                if (!isHaveErrors)
                {
                    createdMessagesCount += addrsPacksStd.Count;
                    createdMessagesCount += addrsPacksSbr.Count;
                }
                else
                    AddToNotSendedDocumentInfoList(notSendedDocumentInfoList, documentInfo);

                // In the manual flow, after a clean send, the checked addressees are removed from
                // the cached ListOutToSend entry. Then the first cached document whose addressee
                // list is empty or null is dropped. That removes at most one document, which need
                // not be the one just sent.
                if (!isOais && !AppCommandArgs.ShowAllToSend && !isHaveErrors)
                {
                    var doc = ListOutToSend.Instance.Data.FirstOrDefault(item => item.Isn == document.Isn);
                    doc?.AddresseeList.RemoveAll(x => x.IsChecked);
                    var docToRem = ListOutToSend.Instance.Data.FirstOrDefault(item => item.AddresseeList?.FirstOrDefault() == null);
                    if (docToRem != null)
                        ListOutToSend.Instance.Data.Remove(docToRem);
                }


                if (isHaveErrors) return false;

                return true;
            }
            catch (CancelException)
            {
                DirectoryExtensions.Delete(pathToPacketFolder, false);
                AddToNotSendedDocumentInfoList(notSendedDocumentInfoList, documentInfo);
                return false;
            }
            catch (CustomException ex)
            {
                UserSenderLogger.Instance.Write(ex.ToString());

                DirectoryExtensions.Delete(pathToPacketFolder, false);
                AddToNotSendedDocumentInfoList(notSendedDocumentInfoList, documentInfo);

                NoticeInfo ni = null;
                // A notice is attached only in the OAIS flow and never for NO_REACT errors.
                if (ex.ErrCode != ErrorCode.NO_REACT)
                    if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
                        ni = new NoticeInfo(ex.ErrCode, currentMsgId, document.RegNum, document.DocDate, PacketKind.Out);
                DialogFactory.ShowMessage("Документ " + documentInfo + " не отправлен по СМДО: " + ex.GetRootMessage(),
                    MelviliaMsgBoxFlags.Error | messageFlags, null, ni);
                return false;
            }
            catch (Exception ex)
            {
                UserSenderLogger.Instance.Write(ex.ToString());

                DirectoryExtensions.Delete(pathToPacketFolder, false);
                AddToNotSendedDocumentInfoList(notSendedDocumentInfoList, documentInfo);

                NoticeInfo ni = null;
                if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
                    ni = new NoticeInfo(ErrorCode.EXCEPTION_WHILE_SENDING, currentMsgId, document.RegNum, document.DocDate, PacketKind.Out);
                DialogFactory.ShowMessage(
                    "Документ " + documentInfo + " не отправлен по СМДО",
                    MelviliaMsgBoxFlags.Error | messageFlags, ex.GetRootMessage() + "\r\n" + ex.StackTrace, ni);
                return false;
            }
            finally
            {
                // Releases this document's check-in on every path that went through AddCheckin,
                // including the early false returns.
                Checkin_Repository.RemoveCheckin(CheckinOperationType.отправка_документа, CheckinTargetType.ISN_документа,
                    document.Isn);
            }
        }

        /// <summary>
        /// Sends one set of addressee packs. Unlike the OAIS stage, each pack is recorded in both
        /// the local database and the SED whether it succeeded or failed. On failure the locally
        /// built package is stored in place of the router's answer. The pathToPacketFolder argument
        /// is only a starting value: it is replaced for each pack, and the caller does not see the
        /// new path.
        /// </summary>
        private static async Task<bool> SendPackAsync(string pathToPacketFolder, List<List<Addressee>> addrsPacks,
            DocOut document, bool isOais, bool sobr, bool isHaveErrors, StoredSettings ss, string documentInfo, List<string> notSendedDocumentInfoList,
            MelviliaMsgBoxFlags messageFlags)
        {
            foreach (var addrPack in addrsPacks)
            {
                UserSenderLogger.Instance.Write($"Отправка {(addrsPacks.IndexOf(addrPack) + 1)} пакета адресатов");

                var guid = Guid.NewGuid();
                pathToPacketFolder = Path.Combine(SharedSettings.FolderTemp, $"_{guid}");
                UserSenderLogger.Instance.Write("Путь для выгрузки данных пакета - " + pathToPacketFolder);

                UserSenderLogger.Instance.Write("Создание пакета");

                Directory.CreateDirectory(pathToPacketFolder);
                var createParams = new OutPackageCreatorParams(addrPack, guid, document, pathToPacketFolder, AliasFileHelper.ShouldSendAlias, false);
                // The sobr flag tells the package creator to build the SOBR variant. The expansion
                // zone is added below only with the SOBR license.
                OutPackage packet = await OutPackageCreator.CreateRegistrationPackageAsync(createParams, sobr);

                if (sobr && LicenseChecker.Contains_SOBR)
                    packet.PackageContent.Envelop.Body.Expansion = await GetExpansionZoneForSobrAsync(document);

                var jsonPacket = JsonConvert.SerializeObject(packet);
                var parameters = new Dictionary<RequestBuilderParameterType, string>
                {
                    { RequestBuilderParameterType.RegistrationTokenContent ,  jsonPacket}
                };

                OutPackage parsedAnswer = null;

                string responseCode = string.Empty;
                string answer = string.Empty;
                string errorAnswer = string.Empty;
                string url = string.Empty;

                UserSenderLogger.Instance.Write("Обработка файлов перед отправкой");

                // Documents without files skip renaming and signature verification.
                if (document.FileCount != 0)
                {
                    await ProcessFilesBeforeSendAsync(isOais, packet, pathToPacketFolder, document.Type);
                }

                try
                {
                    UserSenderLogger.Instance.Write("Отправка пакета документа");

                    // A thrown request and a reply that does not deserialize are handled
                    // differently below. The second still leaves the raw answer available for
                    // ErrorsParser.
                    answer = HttpContext.SendRequest(RequestType.Пакет_регистрации, parameters, ss, out responseCode, out url);
                    parsedAnswer = JsonConvert.DeserializeObject<OutPackage>(answer);
                    parsedAnswer.Files = new List<FileWithEdsModel>(packet.Files);
                }
                catch (JsonSerializationException jse)
                {
                    UserSenderLogger.Instance.Write(jse.ToString());
                    isHaveErrors = true;
                    errorAnswer = ErrorsParser.GetError(answer);
                    UserSenderLogger.Instance.Write(errorAnswer);
                }
                catch (Exception ex)
                {
                    // Walks the InnerException chain looking for a SocketException. If one is
                    // found, a connection-loss toast is shown. The loop still goes on to the next
                    // pack.
                    var exception = ex;
                    while (exception != null && !(exception is SocketException))
                        exception = exception.InnerException;

                    if (exception is SocketException)
                        Toaster.Show("Нет связи с Модернизированной ОАИС, отправка пакетов не выполняется", false, NotificationType.Error, false);

                    errorAnswer = string.IsNullOrEmpty(answer) ? ex.GetAllMessagesInString() : ErrorsParser.GetError(answer);

                    UserSenderLogger.Instance.Write(ex.ToString());
                    UserSenderLogger.Instance.Write(errorAnswer);

                    isHaveErrors = true;
                    AddToNotSendedDocumentInfoList(notSendedDocumentInfoList, documentInfo);
                }
                // PackageId is logged empty when the pack failed, because parsedAnswer is still
                // null.
                UserSenderLogger.Instance.Write("Отправлен пакет документа " + documentInfo + " - " + parsedAnswer?.PackageId);

                Directory.Delete(pathToPacketFolder, true);

                // On failure the built package supplies msg_id, dtstamp and files. isSuccess false
                // makes the stored message Hidden, with the ЗаявкаНеПринятаМарш status.
                await SaveInfoToMelviliaDbAsync(document, isHaveErrors ? packet : parsedAnswer, document.Isn, addrPack, !isHaveErrors, responseCode,
                    jsonPacket, answer, errorAnswer, url, isOais);

                // isOais is always passed as false here, so SED update failures raise a dialog,
                // and network-type errors are rethrown and stop the remaining packs.
                await SaveInfoToSedDbAsync(document, isHaveErrors ? packet : parsedAnswer, addrPack, documentInfo,
                    messageFlags, !isHaveErrors, errorAnswer, responseCode, false);

                parsedAnswer = null;
            }

            return isHaveErrors;
        }

        /// <summary>
        /// Skipped when ShowAllToSend is on (returns false). Otherwise, for every SED addressee
        /// with a send date, any local addressee with the same IsnRefSend is removed and logged.
        /// Example: if 2 of 5 addressees already have send dates, the list shrinks to 3 and the
        /// method returns true.
        /// </summary>
        private static async Task<bool> CheckAddresseeAsync(DocOut doc)
        {
            bool result = false;
            if (AppCommandArgs.ShowAllToSend)
                return result;

            var rcAddrs = await Hatiko.CurrentProvider.GetRcAddrsAsync(doc.Isn);
            foreach (var rcAddr in rcAddrs)
            {
                if (rcAddr.SendDate.HasValue)
                {
                    List<Addressee> adrForDelete = doc.AddresseeList.Where(x => x.IsnRefSend == rcAddr.IsnRefSend).ToList();
                    if (adrForDelete.Count > 0)
                    {
                        foreach (Addressee addr in adrForDelete)
                        {
                            doc.AddresseeList.Remove(addr);
                            UserSenderLogger.Instance.Write("Формирование заявки для документа № " + doc.RegNum + " от " + doc.DocDate.ToShortDateString()
                                + ". Адресат " + addr.SmdoCode + " не включен в отправку: "
                                + $"уже проставлена дата отправки {rcAddr.SendDate}. ISN отправки {rcAddr.IsnRefSend}. Адресат: {addr.Name}.");
                        }
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the addressees for one pack set. The OAIS flow takes all of them, the manual
        /// flow only the checked ones, and forSo picks the SOBR subset. It then applies the
        /// message-type and error restrictions, gives each alias addressee its own pack, and splits
        /// the rest by the per-package limit. Example: with a limit of 100, 2 alias addressees and
        /// 250 others give packs of 1, 1, 100, 100 and 50.
        /// </summary>
        private static List<List<Addressee>> GetAddrsPacks(DocOut document, bool isOais, bool isAddressesChanged, bool forSo)
        {
            var addreses = isOais ? document.AddresseeList : document.AddresseeList.Where(item => item.IsChecked).ToList();

            var listWithoutErrors = new List<Addressee>();

            foreach (Addressee av in addreses)
            {
                if (!forSo)
                {
                    // "org25018" belongs to the standard set only while no SOBR license is
                    // present. With the license it moves to the forSo set.
                    if (!av.SmdoCode.EqualsIgnoreCase("org25018"))
                    {
                        listWithoutErrors.Add(av);
                    }
                    else
                    {
                        if (!LicenseChecker.Contains_SOBR)
                            listWithoutErrors.Add(av);
                    }
                }
                else
                {
                    if (av.SmdoCode.EqualsIgnoreCase("org25018") && LicenseChecker.Contains_SOBR)
                        listWithoutErrors.Add(av);
                }
            }


            // An empty selection becomes ADDRESSES_ALREADY_SENT when CheckAddresseeAsync removed
            // addressees, and ADDRESSES_NOT_SELECTED otherwise. The log entry is written only in
            // the manual flow.
            if (listWithoutErrors.Count == 0)
            {
                if (isAddressesChanged)
                {
                    if (!isOais)
                        UserSenderLogger.Instance.Write("Заявка для документа № " + document.RegNum + " от " + document.DocDate.ToShortDateString()
                            + " не сформирована: у всех адресатов уже проставлены дата и время отправки.");
                    throw new CustomException("Всем адресатам уже выполнена отправка другим пользователем.", ErrorCode.ADDRESSES_ALREADY_SENT);
                }

                if (!isOais)
                    UserSenderLogger.Instance.Write("Заявка для документа № " + document.RegNum + " от " + document.DocDate.ToShortDateString()
                        + " не сформирована: не выбрано ни одного адресата.");
                throw new CustomException("Не выбрано ни одного адресата.", ErrorCode.ADDRESSES_NOT_SELECTED);
            }

            // For any type other than document-answer, checked "s_window", "OneWin" or "Org13388"
            // addressees stop the send with NO_REACT. Unchecked ones pass this test, including in
            // the OAIS flow.
            if (document.Type != MessageType.DocumentAnswer)
            {
                Addressee ha = listWithoutErrors.FirstOrDefault(x =>
                    (x.SmdoCode.EqualsIgnoreCase("s_window") ||
                     x.SmdoCode.EqualsIgnoreCase("OneWin")) && x.IsChecked);
                if (ha != null)
                    throw new CustomException(
                        "Отправка адресату \"" + ha.Name +
                        "\" возможна только с типом сообщения \"документ-ответ\".", ErrorCode.NO_REACT);

                Addressee org13388 =
                    listWithoutErrors.FirstOrDefault(x =>
                        x.SmdoCode.EqualsIgnoreCase("Org13388") && x.IsChecked);
                if (org13388 != null)
                    throw new CustomException(
                        "Отправка адресату \"" + org13388.Name +
                        "\" возможна только с типом сообщения \"документ-ответ\".", ErrorCode.NO_REACT);
            }

            // Any addressee with an error flagged RestrictSend blocks the whole set. The message
            // lists each such addressee's NameWithErrors, separated by blank lines.
            var errorList =
                listWithoutErrors.Where(x => x.ErrorList.Any(y => y.RestrictSend));

            if (errorList.Count() > 0)
                throw new CustomException("Выбраны адресаты с ошибками:" + Environment.NewLine + Environment.NewLine +
                    string.Join(Environment.NewLine + Environment.NewLine, errorList.Select(x => x.NameWithErrors)), ErrorCode.ADDRS_WITH_ERRORS_SELECTED);

            // GetAliasAddreses removes the alias addressees from listWithoutErrors, so each
            // addressee lands in exactly one pack.
            var aliasOrgs = GetAliasAddreses(listWithoutErrors);

            // The value is only an initial list capacity, computed with integer division. For 2
            // aliases and 250 others with a limit of 100 it is 2 + 2 = 4, and the list grows when
            // more packs are added.
            var addrsPacks = new List<List<Addressee>>(aliasOrgs.Count + listWithoutErrors.Count /
                Constants.MAXIMUM_NUMBER_OF_RECIPIENTS_IN_ONE_PACKAGE);

            foreach (Addressee ao in aliasOrgs)
                addrsPacks.Add(new List<Addressee> { ao });

            addrsPacks.AddRange(listWithoutErrors.Split(Constants.MAXIMUM_NUMBER_OF_RECIPIENTS_IN_ONE_PACKAGE)
                .Select(x => x.ToList()).ToList());

            return addrsPacks;
        }

        /// <summary>
        /// Returns the addressees that get a separate alias pack, and removes them from the passed
        /// list. A candidate's SmdoCode, trimmed and lower-cased, must be in OrgsForSendAlias. Its
        /// alias is the first entry whose name contains its SendTo text, compared
        /// case-insensitively after trimming. Candidates with no alias stay in the normal list and
        /// are only logged.
        /// </summary>
        private static List<Addressee> GetAliasAddreses(List<Addressee> adrlist)
        {
            var aliasOrgs = new List<Addressee>();

            if (!AliasFileHelper.ShouldSendAlias) return aliasOrgs;

            // ToList takes a snapshot, so removing entries from adrlist inside the loop does not
            // disturb the loop.
            var ao = adrlist.Where(x =>
                AliasFileHelper.OrgsForSendAlias.Contains(x.SmdoCode?.Trim().ToLower()))
                .ToList();
            foreach (var address in ao)
            {
                // Matching is by substring, so a short SendTo value can match a longer alias name,
                // and the first such alias wins.
                var alias = AliasFileHelper.Aliases.FirstOrDefault(item =>
                    item.Name.Trim().ToLower().Contains(address.SendTo.Trim().ToLower()));
                if (alias != null)
                {
                    address.AliasName = alias.Alias;
                    aliasOrgs.Add(address);
                    adrlist.Remove(address);
                    UserSenderLogger.Instance.Write(
                        $"Значение organization_string: alias – {alias.Alias}, name – <{address.SendTo}>");
                }
                else
                    UserSenderLogger.Instance.Write(
                        "В файле Alias.xml не найдено совпадение атрибута name и значения поля Кому адресован: " +
                        address.SendTo);
            }

            return aliasOrgs;
        }

        /// <summary>
        /// Checks that the RC can be sent with the chosen message type and throws NO_REACT
        /// otherwise. A document-answer needs a non-empty SMDO_DOCPARENT additional attribute.
        /// Additional documents need to be in the configured doc group and to have a reference link
        /// of the configured type whose RcKind is not "FREE". Other types pass unchecked.
        /// </summary>
        [Obsolete("Untested query")]
        private static async Task CheckMessageTypeAsync(int rcIsn, MessageType type)
        {
            bool result = false;
            switch (type)
            {
                case MessageType.DocumentAnswer:
                    {
                        var addPropName = ArNames.SMDO_DOCPARENT;
                        var addPropValue = await Hatiko.CurrentProvider.GetRcArValueAsync(rcIsn, addPropName);

                        if (string.IsNullOrEmpty(addPropValue))
                        {
                            throw new CustomException(
                                $"Документ не может быть отправлен с типом сообщения \"документ-ответ\" (в РК документа отсутствует или не заполнен дополнительный реквизит \"{addPropName}\").",
                                ErrorCode.NO_REACT);
                        }
                    }
                    break;
                case MessageType.AddDocuments:
                    {
                        #region Проверка на принадлежность группе доп. материалов и наличие необходимой связи с прототипом

                        string rcDocGroupDue = null;
                        // The document group is read with SQL on the EAPI provider, and with the
                        // query-string form on the other API kinds.
                        if (Hatiko.ApiKind == DeloApiKind.EAPI)
                            rcDocGroupDue =
                                await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
                                    "select DUE_DOCGROUP from DOC_RC where ISN_DOC=" + rcIsn.ToString());
                        else
                            rcDocGroupDue =
                                await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
                                    "{getDocRc(isnDoc:" + rcIsn.ToString() + "){dueDocgroup}}");

                        // Only when the group matches are the links searched. A wrong group leaves
                        // result false and leads to the same exception as a missing link.
                        if (rcDocGroupDue.Equals(SharedSettings.Current.CurrentAdditionalDocGroupDCode))
                        {
                            var refLinks = await Hatiko.CurrentProvider.GetRefLinksAsync(rcIsn);
                            foreach (var link in refLinks)
                            {
                                if (link.TypeLink.Isn == SharedSettings.Current.CurrentAdditionalDocLinkIsn &&
                                    !link.RcKind.EqualsIgnoreCase("FREE"))
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }

                        if (!result)
                            throw new CustomException(
                                $"Документ не может быть отправлен с типом сообщения \"доп. материалы\" (документ не принадлежит группе \"{SharedSettings.Current.CurrentAdditionalDocGroupName}\" или в РК документа отсутствует связка \"{SharedSettings.Current.CurrentAdditionalDocLinkName} - {SharedSettings.Current.CurrentAdditionalDocPareLinkName}\").",
                                ErrorCode.NO_REACT);

                        #endregion
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Takes the DocTransfer list from the Document body for document and document-answer
        /// types, and from the first AddDocuments folder for additional documents. It then renames
        /// the files on disk and, when CheckDocOutSigns is on, verifies their signatures. Any other
        /// type yields an empty list, so nothing is renamed.
        /// </summary>
        private static async Task ProcessFilesBeforeSendAsync(bool isOais, OutPackage message, string pathToPacketFolder, MessageType messageType)
        {
            var docTransferList = new List<DocTransfer30>();
            switch (messageType)
            {
                case MessageType.Document:
                case MessageType.DocumentAnswer: docTransferList = message.PackageContent.Envelop.Body.Document.DocTransfer; break;
                case MessageType.AddDocuments: docTransferList = message.PackageContent.Envelop.Body.AddDocuments.Folder[0].DocTransfer; break;
            }

            RenameFiles(docTransferList, pathToPacketFolder);

            if (SharedSettings.Current.CheckDocOutSigns)
                await EDSProcessor.VerifyOutgoingSigsAsync(docTransferList, pathToPacketFolder);
        }

        /// <summary>
        /// Renames each packaged file in folderPath from its sanitized DocTransfer name to its
        /// Data.Referenceid. The file must exist under the sanitized name, and File.Move throws if
        /// it is missing or if the target name already exists.
        /// </summary>
        public static void RenameFiles(List<DocTransfer30> docTransferList, string folderPath)
        {
            foreach (var docTransfer in docTransferList)
            {
                File.Move(Path.Combine(folderPath, docTransfer.Name.ReplaceInvalidFileNameChars("_")),
                    Path.Combine(folderPath, docTransfer.Data.Referenceid));
            }
        }

        /// <summary>
        /// Stores one sent or rejected pack locally. The Out_Message is inserted first, and its Id
        /// becomes the Message_Id of every addressee and file row. Each file is inserted with its
        /// Out_Eds objects already added to its Edses. A request/response record closes the set. An
        /// empty responseCode is stored as "601".
        /// </summary>
        private static async Task SaveInfoToMelviliaDbAsync(DocOut document, OutPackage message, int rcIsn, List<Addressee> addresseeList,
            bool isSuccess, string responseCode, string requestJSONPacket, string answerJSONPacket, string errorAnswer, string requestUrl, bool isOais)
        {
            if (string.IsNullOrEmpty(responseCode))
                responseCode = "601";

            Out_Message outMessage = await CreateOutMessageAsync(message, document, isSuccess, rcIsn, responseCode, isOais);
            Out_Message_Repository.Insert(outMessage);

            foreach (Addressee addressee in addresseeList)
            {
                Out_Addressee adressee = CreateOutAddressee(outMessage.Id, addressee);
                Out_Addressee_Repository.Insert(adressee);
            }

            foreach (FileWithEdsModel file in message.Files)
            {
                Out_File outFile = CreateOutFile(outMessage.Id, file);

                foreach (EdsModel eds in file.Edses)
                {
                    Out_Eds outEds = CreateOutEds(eds, outFile);
                    outFile.Edses.Add(outEds);
                }

                Out_File_Repository.Insert(outFile);
            }

            var requestUserData = new UserRequestData(RequestDataTypeKind.Запрос, false,
                requestJSONPacket, requestUrl);
            var responseUserData = new UserRequestData(RequestDataTypeKind.Ответ, false,
                answerJSONPacket, requestUrl);
            UserRequestRepository.Insert(new UserRequest(outMessage, responseCode,
                requestUserData, responseUserData, isSuccess, errorAnswer));
        }

        /// <summary>
        /// Maps a package and its document to a new Out_Message row. The card registration ISN is
        /// read from DOC_RC, by SQL on the EAPI provider and by the query-string form otherwise. A
        /// rejected pack is stored Hidden, with status ЗаявкаНеПринятаМарш and FilesProcessed 0.
        /// Progress is measured in files with signatures, in steps of 1. An empty Contents value is
        /// stored as null.
        /// </summary>
        [Obsolete("Untested query")]
        private static async Task<Out_Message> CreateOutMessageAsync(OutPackage message, DocOut document,
            bool isSuccess, int rcIsn, string responseCode, bool isOais)
        {
            int cardRegIsn;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                cardRegIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>("select isn_card_reg from DOC_RC where ISN_DOC=" + rcIsn.ToString());
            else
                cardRegIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>("{getDocRc(isnDoc:" + rcIsn.ToString() + "){isnCardReg}}");

            Out_Message outMessage = new Out_Message
            {
                Message_Guid = message.PackageContent.Envelop.msg_id,
                PackageId = message.PackageId,
                Message_Type = document.Type,
                DateSent = message.PackageContent.Envelop.dtstamp.GetDateTime(default),
                Send_Date = null,
                Rc_Isn = document.Isn, // ISN РК документа
                Rc_Kind = (short)document.DocKind,// код вида РКК документа
                Regnum = document.RegNum, // регистрационный номер РК документа
                Docdate = document.DocDate,
                Contents = document.Contents.Equals(string.Empty) ? null : document.Contents, // содержание
                Card_Reg_Isn = cardRegIsn,// ISN карточки документа
                UserIsnSED = Hatiko.CurrentProvider.ActiveUser.Isn, // ISN отправителя документа
                UserIdMELVILIA = SharedSettings.Current.UserId, // ID (логин) отправителя документа
                Hidden = !isSuccess,
                // Статус результат обработки ошибки для первого формирования заявки
                Status = isSuccess ? OutMessageStatus.ЗаявкаПринятаМарш : OutMessageStatus.ЗаявкаНеПринятаМарш,
                StatusDate = DateTime.Now,
                // Объем передаваемых данных файлов в байтах
                FileDataSize = message.FilesSize(),
                // Количество передаваемых файлов
                FilesCount = message.FilesCount(),
                // Количество передаваемых файлов с ЭЦП
                FilesWithEdsCount = message.FilesWithEdsCount(),
                // Количество обработанных файлов
                FilesProcessed = isSuccess ? message.FilesCount() : 0,
                // Шаг прогрессбара = 1
                SentProgressValue = 1,
                // Значение прогресса=число файлов с ЭЦП
                SentProgressTotal = message.FilesWithEdsCount(),
                ErrorCode = responseCode,
                ErrorText = string.Empty,
                IsDeleted = false,
                CREATE_DATE = DateTime.Now,
                IsOais = isOais
            };


            return outMessage;
        }

        /// <summary>
        /// New addressee rows start with the _100_Created status and Delo_Status 0. Delivery and
        /// registration fields stay null until later processing fills them.
        /// </summary>
        private static Out_Addressee CreateOutAddressee(int messageId, Addressee addressee)
        {
            var adressee = new Out_Addressee
            {
                Message_Id = messageId,
                Isn_Ref_Send = addressee.IsnRefSend,
                Smdo_Code = addressee.SmdoCode,
                Name = addressee.Name,
                IdAbonent = addressee.NsesId,
                Delivery_Date = null,
                Reg_Number = null,
                Regdate = null,
                Smdo_Status = MessageStatus._100_Created,
                Delo_Status = 0,
                CREATE_DATE = DateTime.Now
            };

            return adressee;
        }

        /// <summary>
        /// AttachName takes the file's ReferenceId, the same name RenameFiles gave the file on
        /// disk. UnloadFileOnDiskAsync and SendFileAsync later use it. AttachmentId stays null
        /// until GetFileAttachmentIdAsync uploads the file.
        /// </summary>
        private static Out_File CreateOutFile(int messageId, FileWithEdsModel file)
        {
            var outFile = new Out_File
            {
                Message_Id = messageId,
                Isn_Ref_File = file.Isn,
                Name = file.Name,
                Hash = file.Hash,
                Size = file.Size,
                SentStatus = SentStatusKind.Создана,
                CountEDS = file.Edses.Count,
                AttachmentId = null,
                AttachName = file.ReferenceId,
            };


            return outFile;
        }

        /// <summary>
        /// Each signature starts as Создана. The OAIS stage resends every signature not yet marked
        /// Успешно.
        /// </summary>
        private static Out_Eds CreateOutEds(EdsModel eds, Out_File file)
        {
            Out_Eds outEds = new Out_Eds
            {
                Isn = eds.Isn,
                CERTIFICATE_OWNER = eds.Signer,
                CHANGE_DATE = null,
                CREATE_DATE = DateTime.Now,
                Hash = eds.Hash,
                OutFile = file,
                SentStatus = SentStatusKind.Создана,
                SignDate = eds.SignTime
            };

            return outEds;
        }

        /// <summary>
        /// Writes the outcome of one manual pack to each addressee's SED record. The new note is
        /// put in front of the existing note, and on success the package dtstamp becomes the send
        /// date. Addressees missing from the SED are skipped. In manual mode a failed update sets
        /// an error flag that leads to one dialog after the loop, showing only the last error text.
        /// Network-type failures are rethrown at once.
        /// </summary>
        private static async Task SaveInfoToSedDbAsync(DocOut docOut, OutPackage message, List<Addressee> addressees,
            string documentInfo, MelviliaMsgBoxFlags messageFlags, bool isSuccessfulSend, string errorAnswer, string responseCode, bool isOais)
        {
            DateTime createDate;
            createDate = message.PackageContent.Envelop.dtstamp.GetDateTime(default);

            bool isHaveErrors = false;
            string updateRefSendError = string.Empty;
            foreach (var addr in addressees)
            {
                List<AddrModel> addrList = await SqlQueriesCustom.GetAddrListAsync(new[] { addr.IsnRefSend });

                if (addrList.Count == 0)
                    continue;


                // Accepted and rejected packs share the Msg_id text. A rejected pack also shows
                // the response code and the parsed error.
                string note = isSuccessfulSend
                    ? $"<{SharedSettings.Current.UserId}СМДО, {createDate}, заявка: отправлена на марш. (Msg_id {message.PackageContent.Envelop.msg_id}); принята марш. ({message.PackageId})/>" +
                      addrList.FirstOrDefault()?.Note
                    : $"<{SharedSettings.Current.UserId}СМДО, {createDate},заявка: отправлена на марш. (Msg_id {message.PackageContent.Envelop.msg_id}) не принята марш. ({responseCode}/{errorAnswer})/>" +
                      addrList.FirstOrDefault()?.Note;

                object regNumber = addrList[0].RegN;
                // While the SED registration date is DBNull, the registration-number field is set
                // to "создан пакет: " plus the package time. Once a date exists, the existing
                // number is kept.
                if (Convert.IsDBNull(addrList[0].RegDate))
                    regNumber = $"создан пакет: {createDate}";

                try
                {
                    if (isSuccessfulSend)
                    {
                        // The send date is written only on success. The failure call below passes
                        // null instead, so only the note and number change.
                        await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(docOut.Isn, addr.IsnRefSend,
                            addrList[0].IsnContact.Value, createDate, addrList[0].SendPerson, addrList[0].IsnDelivery, note, Convert.ToString(regNumber), addrList[0].RegDate, 0);
                    }
                    else
                    {
                        await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(docOut.Isn, addr.IsnRefSend,
                            addrList[0].IsnContact.Value, null, addrList[0].SendPerson, addrList[0].IsnDelivery, note, Convert.ToString(regNumber), addrList[0].RegDate, 0);
                    }
                }
                catch (Exception ex)
                {
                    updateRefSendError = ex.Message;
                    if (!isOais)
                    {
                        isHaveErrors = true;
                        // Errors whose message contains these network phrases are rethrown as a
                        // new Exception with the same text. The exception leaves SendPackAsync and
                        // ends up in SendDocumentAsync's generic handler.
                        if (ex.Message.Contains("Общая ошибка сети") || ex.Message.Contains("Ошибка соединения"))
                            throw new Exception(ex.Message);
                    }
                }
            }

            if (isHaveErrors)
            {
                NoticeInfo ni = null;
                if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
                    ni = new NoticeInfo(ErrorCode.ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC, message.PackageContent.Envelop.msg_id, docOut.RegNum, docOut.DocDate, PacketKind.Out);
                DialogFactory.ShowMessage("Ошибка при проставлении отметки отправки адресату документа " + documentInfo +
                                          ": " + updateRefSendError + Environment.NewLine + Environment.NewLine + "Отметка отправки адресату документа не проставлена!",
                                    MelviliaMsgBoxFlags.Error | messageFlags, null, ni);
            }
        }

        /// <summary>
        /// OAIS-flow counterpart that takes in-memory addressees and returns error texts instead of
        /// showing a dialog. An addressee not found in the SED gets Delo_Status 1 and is skipped.
        /// </summary>
        private static async Task<string[]> SaveInfoToSedAsync(int docIsn, string noteMessage, DateTime? dateSend, List<Addressee> addressees)
        {
            var result = new List<string>();
            foreach (var addr in addressees)
            {
                List<AddrModel> addrList = await SqlQueriesCustom.GetAddrListAsync(new[] { addr.IsnRefSend });

                if (addrList.Count == 0)
                {
                    Out_Addressee_Repository.Update_DeloStatus(addr.Id, 1);
                    continue;
                }

                object regNumber = addrList[0].RegN;
                if (Convert.IsDBNull(addrList[0].RegDate))
                    regNumber = $"создан пакет: {dateSend}";


                // The new note is put in front of the addressee's existing SED note, so the latest
                // entry comes first.
                var addrNote = noteMessage + addrList.FirstOrDefault().Note;
                try
                {
                    await EditSedAdresseeUnsafeAsync(docIsn, addr.IsnRefSend, addrList[0].IsnContact, dateSend, addrList[0].SendPerson,
                        addrList[0].IsnDelivery, addrNote, regNumber, addrList[0].RegDate);
                }
                catch (Exception ex)
                {
                    result.Add(ex.Message + " " + Environment.NewLine + "Отметка о формировании документа адресату не проставлена!");
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Same as the overload above, but the addressees are read from the local rows of the
        /// stored message. A failed SED update also sets Delo_Status 1 for that addressee, and the
        /// error text is returned to the caller.
        /// </summary>
        internal static async Task<string[]> SaveInfoToSedAsync(int docIsn, string noteMessage, DateTime? dateSend, Out_Message message)
        {
            var result = new List<string>();
            Out_Addressee[] addressees = Out_Addressee_Repository.Select(message.Id, null);

            foreach (var addr in addressees)
            {
                List<AddrModel> addrList = await SqlQueriesCustom.GetAddrListAsync(new[] { addr.Isn_Ref_Send });

                if (addrList.Count == 0)
                {
                    Out_Addressee_Repository.Update_DeloStatus(addr.Id, 1);
                    continue;
                }

                object regNumber = addrList[0].RegN;
                if (Convert.IsDBNull(addrList[0].RegDate))
                    regNumber = $"создан пакет: {dateSend}";


                var addrNote = noteMessage + addrList.FirstOrDefault().Note;
                try
                {
                    await EditSedAdresseeUnsafeAsync(docIsn, addr.Isn_Ref_Send, addrList[0].IsnContact, dateSend, addrList[0].SendPerson,
                        addrList[0].IsnDelivery, addrNote, regNumber, addrList[0].RegDate);
                }
                catch (Exception ex)
                {
                    Out_Addressee_Repository.Update_DeloStatus(addr.Id, 1);
                    result.Add(ex.Message + " " + Environment.NewLine + "Отметка о формировании документа адресату не проставлена!");
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the router attachment id for one file. A file already marked Успешно returns its
        /// stored id without any upload. Otherwise the file is unloaded from the SED, checked
        /// against the hash saved at registration, uploaded, and the attempt is recorded. The id
        /// read back is the one SetStatus was given. A hash mismatch logs both hashes and throws
        /// HashCompairingException. A failed upload throws FileSendException.
        /// </summary>
        internal static async Task<string> GetFileAttachmentIdAsync(Out_File file, string packageId, EdRcOut rc, StoredSettings ss)
        {
            string result;
            if (file.SentStatus != SentStatusKind.Успешно)
            {
                string filePath = await UnloadFileOnDiskAsync(rc, file.Isn_Ref_File, file.AttachName);

                bool hashChecked = BeltCalculator.CheckHashOfFile(filePath, file.Hash);
                if (!hashChecked)
                {
                    OutOaisLogger.Instance.Write("Ошибка сопоставления хеша для файла " + file.Name + " (" + file.AttachName + ") - хеш в БД ИПО " + file.Hash);
                    string hash = BeltCalculator.CalcBeltOfFile(filePath);
                    OutOaisLogger.Instance.Write("Хеш файла по пути " + filePath + " - " + hash);
                    throw new HashCompairingException(file.Isn_Ref_File, file.Name, ErrorCode.HASH_COMPARING);
                }

                ClientResult fileSend = await SendFileAsync(packageId, filePath, file.AttachName, ss);

                Out_File_Repository.SetStatus(file, fileSend.Completed ? SentStatusKind.Успешно : SentStatusKind.Ошибочно, fileSend.AttachmentId);
                var requestData = new UserRequestData(RequestDataTypeKind.Запрос, false, fileSend.RequestJson, fileSend.RequestUrl);
                var responseData = new UserRequestData(RequestDataTypeKind.Ответ, false, fileSend.ResponseJson, fileSend.RequestUrl);
                UserRequestRepository.Insert(new UserRequest(file, ((int)fileSend.ResponseCode).ToString(), fileSend.Completed ? null : fileSend.ResponseJson,
                    requestData, responseData, fileSend.Completed, packageId, DateTime.Now));

                if (fileSend.Completed)
                    result = file.AttachmentId;
                else
                    throw new FileSendException(string.IsNullOrEmpty(fileSend.ResponseCode.ToString()) ? "601" : fileSend.ResponseCode.ToString(),
                        fileSend.ResponseJson, file.Isn_Ref_File, file.Name, ErrorCode.SEND_FILE);
            }
            else
            {
                result = file.AttachmentId;
            }

            return result;
        }

        /// <summary>
        /// Unloads one RC file into FolderSendOais and renames it to fileName. It tries up to 20
        /// times with no delay. Each try calls UnloadFileClassicAsync, and SearchFileName finds the
        /// name the file actually got. Example: if the file never shows up, attempts goes 19, 18 …
        /// 0, and the twentieth miss throws NoFileInSedException. A file missing from the RC also
        /// throws.
        /// </summary>
        public static async Task<string> UnloadFileOnDiskAsync(EdRcOut rc, int fileIsn, string fileName)
        {
            var result = string.Empty;

            var file = rc.Files.FirstOrDefault(x => x.Isn == fileIsn);
            if (file != null)
            {
                int attempts = 20;
                bool repeat = true;
                string fileNameOnDisk = "";
                string filePathOnDisk = "";

                OutOaisLogger.Instance.Write($"Начало выгрузки файла - {file.Name}, РК - №{rc.RegNum} от {rc.DocDate.ToShortDateString()}. Попыток осталось - {attempts}");

                while (repeat)
                {
                    attempts--;
                    await Hatiko.CurrentProvider.UnloadFileClassicAsync(rc.Isn, file.Isn, SharedSettings.FolderSendOais);
                    fileNameOnDisk = OutPackageCreator.SearchFileName(Convert.ToString(file.Name), SharedSettings.FolderSendOais);
                    filePathOnDisk = Path.Combine(SharedSettings.FolderSendOais, fileNameOnDisk);

                    if (File.Exists(filePathOnDisk))
                    {
                        OutOaisLogger.Instance.Write("Файл выгружен по пути " + filePathOnDisk + ". Файл - " + file.Name + ", РК - №" + rc.RegNum + " от " + rc.DocDate.ToShortDateString());
                        repeat = false;
                    }
                    else
                    {
                        OutOaisLogger.Instance.Write($"Файл не выгружен. Файл - {fileName}, РК - {rc.RegNum} от {rc.DocDate}");
                        if (attempts <= 0)
                        {
                            repeat = false;
                            throw new NoFileInSedException(fileIsn, fileName, ErrorCode.FILE_NOT_FOUND);
                        }
                    }

                    if (attempts <= 0)
                        repeat = false;
                }

                result = Path.Combine(SharedSettings.FolderSendOais, fileName);
                // File.Move throws if a file named fileName already exists in FolderSendOais.
                File.Move(filePathOnDisk, result);
            }

            if (file == null || result == string.Empty || !File.Exists(result))
                throw new NoFileInSedException(fileIsn, fileName, ErrorCode.FILE_NOT_FOUND);

            return result;
        }

        /// <summary>
        /// Uploads one file to the package. Any exception is caught, and the ClientResult built
        /// before the call is returned as is. Callers decide success only from its Completed value.
        /// </summary>
        public static async Task<ClientResult> SendFileAsync(string packageId, string filePath, string fileAttachName, StoredSettings ss)
        {
            OutOaisLogger.Instance.Write("Отправка файла: " + filePath);
            ClientResult result = new ClientResult();
            try
            {
                result = await HttpContext.AttachFileAsync(packageId, filePath, fileAttachName, true, ss);
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Builds the JSON signature list for one file. Each signature must be listed on the SED
        /// file, have non-empty content and match the hash stored at registration; the first
        /// failure throws and nothing is sent for the file. The signer name is the text before the
        /// first comma of CERTIFICATE_OWNER, so "A, B, C" becomes "A".
        /// </summary>
        internal static async Task<string> GetSignInJsonAsync(EdRcOut rc, List<Out_Eds> edsToSend, int fileIsn)
        {
            var signatures = new List<SignatureToSend>();

            var file = rc.Files.FirstOrDefault(x => x.Isn == fileIsn);
            if (file == null)
                throw new NoFileInSedException(fileIsn, "", ErrorCode.FILE_NOT_FOUND);

            foreach (var eds in edsToSend)
            {
                var edsFromSed = file.EDSes.FirstOrDefault(x => x.Isn == eds.Isn);
                if (edsFromSed == null)
                    throw new NoEdsInSedException(eds.Isn, eds.CERTIFICATE_OWNER, file.Name, "", ErrorCode.EDS_NOT_FOUND);

                string str = await Hatiko.CurrentProvider.GetEdsContentAsync(rc.Isn, fileIsn, eds.Isn);
                if (string.IsNullOrEmpty(str))
                    throw new NoEdsInSedException(eds.Isn, eds.CERTIFICATE_OWNER, file.Name, "", ErrorCode.EDS_NOT_FOUND);

                bool hashChecked = BeltCalculator.CheckHashContent(str, eds.Hash);
                if (!hashChecked)
                    throw new EdsHashCompairingException(file.Name, eds.Isn, eds.CERTIFICATE_OWNER, "", ErrorCode.HASH_COMPARING);

                signatures.Add(new SignatureToSend(str, null, eds.CERTIFICATE_OWNER.Split(',').FirstOrDefault(), eds.SignDate, null, null));
            }

            return JsonConvert.SerializeObject(signatures);
        }

        /// <summary>
        /// Posts the signatures of one attached file and returns false instead of throwing. The
        /// reply is deserialized as OutAttachment only to check that it parses. On failure an empty
        /// code becomes "601". If a JsonSerializationException is found in the exception chain, the
        /// error text is parsed from the reply; otherwise all exception messages are used.
        /// </summary>
        internal static bool SendEds(string signInJson, string packageId, string attachId, StoredSettings ss,
            out string responseString, out string responseCode, out string url, out string errorText)
        {
            responseCode = errorText = url = responseString = string.Empty;
            try
            {
                var parameters =
                    new Dictionary<RequestBuilderParameterType, string>
                    {
                        { RequestBuilderParameterType.Eds ,  signInJson},
                        { RequestBuilderParameterType.PacketId, packageId},
                        { RequestBuilderParameterType.FileId , attachId }
                    };

                responseString =
                    HttpContext.SendRequest(RequestType.Отправка_эцп, parameters, ss, out responseCode, out url);
                var test = JsonConvert.DeserializeObject<OutAttachment>(responseString);

                return true;
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(responseCode))
                    responseCode = "601";
                var ex1 = ex.SearchExceptionByType(typeof(JsonSerializationException));
                if (ex1 != null)
                    errorText = ErrorsParser.GetError(responseString);
                else
                    errorText = ex.GetAllMessagesInString();
                return false;
            }
        }

        /// <summary>
        /// Asks the router to send a package whose files and signatures are all uploaded. The
        /// result and out values come straight from HttpContext.GetRequest.
        /// </summary>
        internal static bool ConfirmPackageSend(string packageId, out string responseCode, out string answer)
        {
            var parameters = new Dictionary<RequestBuilderParameterType, string>
            {
                { RequestBuilderParameterType.PacketId, packageId }
            };

            var result = HttpContext.GetRequest(RequestType.Отправка_в_маршрутизатор, parameters, true,
                out responseCode, out answer);

            return result;
        }

        /// <summary>
        /// Adds the entry only once, so the summary does not repeat a document that failed in
        /// several packs.
        /// </summary>
        private static void AddToNotSendedDocumentInfoList(List<string> notSendedDocumentInfoList, string documentInfo)
        {
            if (!notSendedDocumentInfoList.Contains(documentInfo))
            {
                notSendedDocumentInfoList.Add(documentInfo);
            }
        }

        /// <summary>
        /// Turns an OAIS second-stage exception into the texts for the message row, the SED note,
        /// the log and the dialog, plus a status and an error code. The first matching branch wins.
        /// Only file, signature and confirmation send failures set ОтправДокумНеВыпол and a
        /// response code. Other known types keep НевозмСформирЗапрос with an empty code. The log
        /// line is always written.
        /// </summary>
        internal static void HandleError(Exception ex, Out_Message message, bool isOais,
           out string outMessageMessage, out string noteMessage, out string logMessage, out string dialogMessage, out string errorCode, out OutMessageStatus status)
        {
            outMessageMessage = noteMessage = logMessage = dialogMessage = errorCode = string.Empty;
            status = OutMessageStatus.НевозмСформирЗапрос;
            if (ex is NoFileInMelviliaException)
            {
                outMessageMessage = "Нет файлов для отправки в БД ИПО";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: невозможно сформировать запрос (в БД ИПО нет файлов для отправки, packageId: {message.PackageId})/>";

                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString()
                             + ": в БД ИПО нет файлов для отправки. Отправка документа невозможна (packageId: " + message.PackageId + ")";
                dialogMessage = "В базе данных ИПО для документа №" + message.Regnum + " от " + message.Docdate.ToShortDateString()
                                + " нет файлов для отправки. Отправка документа невозможна.";
            }
            else if (ex is NoFileInSedException noFileInSedException)
            {
                outMessageMessage = $"Файл {noFileInSedException.FileName} (ISN: {noFileInSedException.FileIsn}) отсутствует в БД СЭД";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: невозможно сформировать запрос(нет файла (ISN: {noFileInSedException.FileName} {noFileInSedException.FileIsn}) в БД СЭД, packageId: {message.PackageId})/>";

                logMessage = $"Документ №{message.Regnum} от {message.Docdate.ToShortDateString()}: нет файла {noFileInSedException.FileName}(ISN: {noFileInSedException.FileIsn}) в БД СЭД."
                             + $"Отправка документа невозможна(packageId: " + message.PackageId + ")";
                dialogMessage = $"В базе данных СЭД в документе №{message.Regnum} от {message.Docdate.ToShortDateString()} отсутствует файл {noFileInSedException.FileName} (ISN: {noFileInSedException.FileIsn}). "
                                + "Отправка документа невозможна.";
            }
            else if (ex is HashCompairingException hashCompairingException)
            {
                outMessageMessage = $"Изменился файл  {hashCompairingException.FileName} (ISN: {hashCompairingException.FileIsn}) с момента отправки заявки";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: невозможно сформировать запрос (изменился файл {hashCompairingException.FileName}, ISN: {hashCompairingException.FileIsn})," +
                              " packageId: " + message.PackageId + ")/>";

                logMessage = $"Документ №{message.Regnum} от {message.Docdate.ToShortDateString()}: изменился файл {hashCompairingException.FileName} (ISN: {hashCompairingException.FileIsn}) с момента отправки заявки. "
                             + "Отправка документа невозможна (packageId: " + message.PackageId + ")";
                dialogMessage = $"В документе №{message.Regnum} от {message.Docdate.ToShortDateString()} изменился файл {hashCompairingException.FileName} (ISN: {hashCompairingException.FileIsn}) с момента отправки заявки. "
                                + "Отправка документа невозможна.";
            }
            else if (ex is FileSendException fileSendException)
            {
                outMessageMessage = fileSendException.ErrorText;
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: запрос на добавление файла {fileSendException.FileName} (ISN: {fileSendException.FileIsn}, packageId: {message.PackageId}); не принят марш."
                              + $" (код ошибки {fileSendException.ErrorCode}/{fileSendException.ErrorText} )";

                logMessage = $"Документ №{message.Regnum} от {message.Docdate.ToShortDateString()}: запрос на добавление файла {fileSendException.FileName} (ISN: {fileSendException.FileIsn}); не принят марш. "
                             + "(ошибка: " + fileSendException.ErrorCode + "/" + fileSendException.ErrorText + " ). Отправка документа невозможна (packageId: " + message.PackageId + ").";
                dialogMessage = $"В документе №{message.Regnum} от {message.Docdate.ToShortDateString()} запрос на добавление файла {fileSendException.FileName} (ISN: {fileSendException.FileIsn}) не принят маршрутизатором "
                                + "(ошибка: " + fileSendException.ErrorCode + "/" + fileSendException.ErrorText + " ). Отправка документа невозможна.";

                errorCode = fileSendException.ErrorCode;

                status = OutMessageStatus.ОтправДокумНеВыпол;
            }
            else if (ex is NoEdsInMelviliaException)
            {
                outMessageMessage = "В файле " + ((NoEdsInMelviliaException)ex).FileName + " нет ЭЦП в БД ИПО";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: невозможно сформировать запрос (в файле {((NoEdsInMelviliaException)ex).FileName} нет ЭЦП в БД ИПО, packageId: {message.PackageId})";

                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString()
                                          + ": в файле " + ((NoEdsInMelviliaException)ex).FileName + " нет ЭЦП в БД ИПО. Отправка документа невозможна (packageId: " + message.PackageId + ").";
                dialogMessage = "В базе данных ИПО в файле " + ((NoEdsInMelviliaException)ex).FileName + " для документа №" + message.Regnum + " от " + message.Docdate.ToShortDateString()
                                          + " нет ЭЦП. Отправка документа невозможна.";
            }
            else if (ex is NoEdsInSedException noEdsInSedException)
            {
                outMessageMessage = $"В БД СЭД отсутствует ЭЦП (ISN: {noEdsInSedException.Isn}): {noEdsInSedException.Owner}";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: невозможно сформировать запрос (в БД СЭД в файле {noEdsInSedException.FileName} нет ЭЦП с ISN {noEdsInSedException.Isn}: {noEdsInSedException.Owner}, "
                              + "attachId:" + noEdsInSedException.AttachmentId + ")/>";

                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString() + ": в БД СЭД в файле " + noEdsInSedException.FileName + " (attachId: " + noEdsInSedException.AttachmentId + ") нет ЭЦП "
                                          + $"(ISN: {noEdsInSedException.Isn}): {noEdsInSedException.Owner}. Отправка документа невозможна (packageId: {message.PackageId}).";
                dialogMessage = $"В базе данных СЭД в файле {noEdsInSedException.FileName} документа №{message.Regnum} от {message.Docdate.ToShortDateString()} отсутствует ЭЦП (ISN: {noEdsInSedException.Isn}): {noEdsInSedException.Owner}."
                                          + " Отправка документа невозможна.";
            }
            else if (ex is EdsHashCompairingException edsHashCompairingException)
            {
                outMessageMessage = $"С момента отправки заявки в файле {edsHashCompairingException.FileName} изменилась ЭЦП (ISN: {edsHashCompairingException.EdsIsn}): {edsHashCompairingException.EdsOwner}";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: невозможно сформировать запрос (в файле {edsHashCompairingException.FileName} изменилась ЭЦП с ISN {edsHashCompairingException.EdsIsn}: {edsHashCompairingException.EdsOwner}, "
                              + "attachId: " + edsHashCompairingException.AttachmentId + ")/>";


                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString()
                                          + ": с момента отправки заявки в файле " + edsHashCompairingException.FileName + " (attachId: " + edsHashCompairingException.AttachmentId + ") изменилась ЭЦП "
                                          + $"(ISN: {edsHashCompairingException.EdsIsn}): {edsHashCompairingException.EdsOwner}. Отправка документа невозможна (packageId: {message.PackageId}).";
                dialogMessage = $"С момента отправки заявки в файле {edsHashCompairingException.FileName} документа №{message.Regnum} от {message.Docdate.ToShortDateString()} изменилась ЭЦП (ISN: {edsHashCompairingException.EdsIsn}): "
                                          + edsHashCompairingException.EdsOwner + ". Отправка документа невозможна.";
            }
            else if (ex is EdsSendException es)
            {
                outMessageMessage = es.ErrorMessage ?? "";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: запрос на добавление ЭЦП к файлу {es.FileName} (attachId: {es.AttachmentId}); не принят марш. "
                              + $"(код ошибки {es.ResponseCode}/{es.ErrorMessage} )/>";

                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString() +
                             ": запрос на добавление ЭЦП к файлу " + es.FileName + " (attachId: " + es.AttachmentId + "); не принят марш. (ошибка: код ошибки " + es.ResponseCode + "/" + es.ErrorMessage + " ). Отправка документа невозможна (packageId: " + message.PackageId + ").";
                dialogMessage = "В документе №" + message.Regnum + " от " + message.Docdate.ToShortDateString() +
                                " запрос на добавление ЭЦП к файлу " + es.FileName + " не принят маршрутизатором (ошибка: код ошибки " + es.ResponseCode + "/" + es.ErrorMessage + " ). Отправка документа невозможна.";
                status = OutMessageStatus.ОтправДокумНеВыпол;
                errorCode = es.ResponseCode;
            }
            else if (ex is SendPacketException sendPacketException)
            {
                outMessageMessage = sendPacketException.ErrorMessage ?? "";
                noteMessage = $"<{SharedSettings.Current.UserId}СМДО, {DateTime.Now}, поток: отправка пакета на обработку (packageId: {message.PackageId}); не принят марш. (код ошибки {sendPacketException.ResponseCode}/{sendPacketException.ErrorMessage} "
                              + ")/>";

                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString() +
                             ": отправка пакета на обработку; не принят марш. (ошибка: код ошибки " + sendPacketException.ResponseCode + "/" + sendPacketException.ErrorMessage + " ). Отправка документа невозможна (packageId: " + message.PackageId + ").";
                dialogMessage = "Запрос на отправку пакета с документом №" + message.Regnum + " от " + message.Docdate.ToShortDateString() +
                                " не принят маршрутизатором (ошибка: код ошибки " + sendPacketException.ResponseCode + "/" + sendPacketException.ErrorMessage + " ). Отправка документа невозможна.";
                status = OutMessageStatus.ОтправДокумНеВыпол;
                errorCode = sendPacketException.ResponseCode;
            }
            else
            {
                // Unrecognized exceptions leave noteMessage empty, use the full message text as
                // the error code, and get a dialog prefixed with "ПОТОК".
                outMessageMessage = ex.GetAllMessagesInString() ?? "";
                logMessage = "Документ №" + message.Regnum + " от " + message.Docdate.ToShortDateString() + ": ошибка при отправке документа (1).\r\n"
                             + ex.GetAllMessagesInString();
                dialogMessage = "ПОТОК\r\n" + logMessage;
                errorCode = ex.GetAllMessagesInString();
            }

            OutOaisLogger.Instance.Write(logMessage);
        }


        #region Common methods

        /// <summary>
        /// Converts the loosely typed SED addressee values before the stored procedure call. A null
        /// contact becomes 0 and a null sender becomes an empty string. Exceptions propagate to the
        /// SaveInfoToSedAsync overloads, which collect them as messages.
        /// </summary>
        private static async Task EditSedAdresseeUnsafeAsync(int isn, int isnRefSend, object isnContact, DateTime? sendDate, object sendPerson, object isnDelivery, string note, object regNumber, object regDate)
        {
            await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(isn, isnRefSend, Convert.ToInt32(isnContact), sendDate, Convert.ToString(sendPerson),
                 EdConvert.ToInt_N(isnDelivery), note, Convert.ToString(regNumber), EdConvert.ToDateTime_N(regDate), 0);
        }

        /// <summary>
        /// Ensures FolderTemp\SEND_OAIS exists before the second OAIS stage starts.
        /// </summary>
        internal static void RestoreTempSendOaisFolder()
        {
            var tempDirPath = Path.Combine(SharedSettings.FolderTemp, "SEND_OAIS");
            if (!Directory.Exists(tempDirPath))
                Directory.CreateDirectory(tempDirPath);
        }

        /// <summary>
        /// Deletes SEND_OAIS with all its contents and recreates it empty. If the folder is
        /// missing, nothing is created here.
        /// </summary>
        internal static void ClearTempSendOaisFolder()
        {
            var tempDirPath = Path.Combine(SharedSettings.FolderTemp, "SEND_OAIS");

            if (Directory.Exists(tempDirPath))
            {
                Directory.Delete(tempDirPath, true);
                Directory.CreateDirectory(tempDirPath);
            }
        }

        /// <summary>
        /// Logs and shows an OAIS send failure as a warning with the SendMail flag. Its NoticeInfo
        /// parses the date back from the short date string, and msgId is the package id or empty,
        /// as callers pass it.
        /// </summary>
        private static void ShowOaisMessages(string message, string regnum, string msgId, string regDate, ErrorCode errorCode)
        {
            OutOaisLogger.Instance.Write("Документ №" + regnum + " от " + regDate +
                                                 " не отправлен по СМДО. Возникла ошибка при отправке: " + message);

            NoticeInfo ni = new NoticeInfo(errorCode, msgId, regnum, regDate.GetDateTimeNullable(), PacketKind.Out);
            string documentInfo = "Документ №" + regnum + " от " + regDate +
                " с видом отправки \"ОАИС\" не отправлен по СМДО: " + message;

            DialogFactory.ShowMessage(documentInfo, MelviliaMsgBoxFlags.Warning | MelviliaMsgBoxFlags.SendMail, null, ni);
        }

        #endregion

        #endregion
    }
}
