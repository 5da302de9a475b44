/*
 * Handles an incoming package that carries a document or additional materials from an addressee.
 * ProcessFailedAsync checks the envelope, maps the document's file transfers to downloaded
 * attachments and builds file records, with optional PDF/A copies. It then checks signatures,
 * stores the message, sends a delivery receipt and confirms the package. On a first pass, any
 * failure instead stores a failed record with no files. CreateInMessage and the public static
 * helpers derive the stored and registration texts (contents, signer, message type, folder
 * details) from the envelope.
 */
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Office.PDF;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Разбор входящих пакетов с документами от адресатов: вложения, проверка ЭЦП, запись в БД ИПО,
    /// квитанция о доставке, подтверждение получения; сведения о документе для БД ИПО и регистрации в СЭД
    /// </summary>
    public sealed class DocFromAddresseProcessor : BaseInboxProcessor<DocFromAddresseProcessor>
    {
        #region Разбор пакета

        /// <summary>
        /// Новый входящий пакет с документом
        /// </summary>
        public Task ProcessAsync(IncomePackage package, string json, Guid usrReqServId)
        {
            // A new package still needs confirmation, is processed as a first pass so that
            // failures become failed records, and has no failed-record id.
            return ProcessFailedAsync(package, json, usrReqServId, true, false, 0);
        }

        /// <summary>
        /// Разбор пакета с документом. Для повторной обработки сбойного документа (по выбору пользователя):
        /// пакет уже подтверждён, ошибка разбора возвращается вызывающему, новой сбойной записи не создаётся
        /// </summary>
        /// <param name="usrReqServId">Запрос получения пакета в БД ИПО</param>
        /// <param name="needConfirm">Подтвердить получение пакета в маршрутизаторе (false - пакет уже подтверждён при первом получении)</param>
        /// <param name="isRepeat">Повторная обработка ранее полученного пакета</param>
        /// <param name="failedMessageId">Id сбойного документа в БД ИПО (0 - новый пакет)</param>
        public async Task ProcessFailedAsync(IncomePackage package, string json, Guid usrReqServId, bool needConfirm, bool isRepeat, int failedMessageId)
        {
            // The envelope may be null here. It is checked inside the try, and the catch only
            // reaches it through null-safe access.
            var envelop = package.Body?.Envelop;
            ReceiverLogger.Instance.Write($"Разбор пакета {package.Id} с документом msg_id: {envelop?.Msg_Id}" +
                                          (isRepeat ? $" (повторная обработка сбойного документа id: {failedMessageId})" : ""), nameof(ProcessFailedAsync));
            try
            {
                // A package needs a header sender and at least one of a main document or
                // additional materials. Otherwise it goes to the failure path.
                if (envelop?.Header?.Sender == null || (envelop.Body?.Document == null && envelop.Body?.AddDocuments == null))
                    throw new Exception("В пакете нет документа или доп. материалов.");

                // If IsSentToUs rejects the package without giving a reason, a default text is
                // used.
                if (!IsSentToUs(package, true, out string reason))
                    throw new Exception(reason ?? "Не указан адресат пакета (to.idAbonent).");

                // Looked up before anything is inserted. The repeat kind found for this message id
                // and sender is stored on the new record.
                var repeatType = In_Message_Repository.CheckExistance(envelop.Msg_Id, envelop.Header.Sender.Id);

                var docTransfers = GetDocTransfers(envelop);
                // A size that does not parse as a long becomes 0, and a null attachment list gives
                // no attachments.
                var attachments = (package.Attachments ?? new List<Attachment30>())
                    .Select(x => new PackageAttachment(package.Id, x.Id, x.Name, long.TryParse(x.Size, out long size) ? size : 0)).ToList();
                // Downloading must come first: CreateInFiles reads each attachment's local file
                // path and file length.
                await FileProcessor.DownloadAttachmentsAsync(docTransfers, attachments);
                // Every transfer must match an attachment by reference id. Otherwise First throws
                // and the package becomes a failed document.
                var inFiles = CreateInFiles(docTransfers, attachments);

                // The signature check works on the file records already built, so a refused
                // package can be written with its files during the check.
                var edsResult = await EdsProcessor.CheckPackageSignaturesAsync(package, json, docTransfers, attachments, inFiles);
                int messageId;
                if (edsResult.Item1)
                {
                    // отказано в доставке: документ и квитанция об ошибке уже записаны при проверке ЭЦП
                    messageId = edsResult.Item2;
                }
                else
                {
                    // Status _10 means confirmation is still to be sent; _20 is used when the
                    // package was confirmed on an earlier pass. The package's user request is then
                    // linked to the new record id.
                    messageId = In_Message_Repository.Insert(CreateInMessage(package, needConfirm ? IncomingDocumentStatus._10_DeliveredNotConfirmed : IncomingDocumentStatus._20_DeliveredAndConfirmed, repeatType, null), inFiles, json);
                    UserRequestRepository.UpdateMelviliaDocIdByPackageId(package.Id, messageId);
                    SharedVariables.NewDocumentCount++; // получен, но ещё не показан в папке "Для регистрации"

                    var regNumber = envelop.Body.Document?.RegNumber;
                    try
                    {
                        // The receipt goes to the package's sending abonent with status 405. It
                        // echoes the envelope sender, message id, registration number and date,
                        // and the package id.
                        new ReceiptSender(package.From.IdAbonent).CreateReceiptStandart(LoggerType.receiv_log, ReceiptType.ABOUT_DELIVERY, MessageStatus._405_DeliveredToAddressee,
                            false, package.DateInTs, messageId, 0, 0, envelop.Header.Sender.Id, envelop.Header.Sender.Name, envelop.Msg_Id,
                            regNumber?.Value, regNumber?.RegDate.GetDateTimeNullable(), null, null, null, package.Id);
                    }
                    catch (Exception ex) when (!(ex is OutOfMemoryException))
                    {
                        // документ получен и записан: без квитанции пакет всё равно подтверждается
                        ReceiverLogger.Instance.Write($"Пакет {package.Id}: квитанция о доставке не сформирована - {ex.GetRootMessage()}", nameof(ProcessFailedAsync));
                        PackageProcessor.RaiseErrorFounded($"Получение пакетов: квитанция о доставке документа №{regNumber?.Value} не сформирована. {ex.GetRootMessage()}");
                    }
                }

                // Confirmation also covers documents refused by the signature check. The
                // confirmed-delivery flag is set only when ConfirmAsync returns true, and nothing
                // is sent when needConfirm is false.
                if (needConfirm && await PackageProcessor.ConfirmAsync(package, messageId, envelop.Msg_Id))
                    In_Message_Repository.UpdateConfirmedDelivery(package.Id, envelop.Msg_Id, false);

                ReceiverLogger.Instance.Write($"Пакет {package.Id} обработан: документ id {messageId}", nameof(ProcessFailedAsync));
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory errors are rethrown as they are, without writing a failed record.
                throw;
            }
            catch (Exception ex) when (!isRepeat)
            {
                // The root message of the exception is used both in the log and as the refusal
                // reason stored on the record.
                var reason = ex.GetRootMessage();
                ReceiverLogger.Instance.Write($"Пакет {package.Id}: сбойный документ - {reason}", nameof(ProcessFailedAsync));

                // Stored with an empty file list and the first-arrival repeat kind. The status is
                // _01 while confirmation is still due and _02 otherwise.
                var messageId = In_Message_Repository.Insert(CreateInMessage(package, needConfirm ? IncomingDocumentStatus._01_Сб_Дост_НеПодтв : IncomingDocumentStatus._02_Сб_Дост_Подтв, RepeatTypeKind.Поступил_впервые, reason),
                                                             new List<In_File>(), json);
                UserRequestRepository.UpdateMelviliaDocIdByPackageId(package.Id, messageId);

                // After a successful confirmation the record moves to the confirmed failed status.
                // Because the envelope may be null here, the message id is passed null-safely.
                if (needConfirm && await PackageProcessor.ConfirmAsync(package, messageId, envelop?.Msg_Id))
                    In_Message_Repository.Update_Status(messageId, IncomingDocumentStatus._02_Сб_Дост_Подтв);

                // Raised through PackageProcessor as well as written to the receiver log.
                PackageProcessor.RaiseErrorFounded($"Получение пакетов: пакет {package.Id} отнесён к сбойным документам. {reason}");
            }
        }

        /// <summary>
        /// Файлы документа по папкам: 0 - основной документ, i+1 - i-я папка доп. материалов
        /// </summary>
        private static Dictionary<byte, List<InDocTransfer30>> GetDocTransfers(InEnvelop30Personal envelop)
        {
            // Key 0 holds the main document's transfers and key i+1 holds the i-th folder's. A
            // null transfer list becomes empty, so every key exists. For example, a document with
            // two folders gives keys 0, 1 and 2, while two folders alone give keys 1 and 2.
            var result = new Dictionary<byte, List<InDocTransfer30>>();
            if (envelop.Body.Document != null)
                result.Add(0, envelop.Body.Document.DocTransfer ?? new List<InDocTransfer30>());
            var folders = envelop.Body.AddDocuments?.Folder ?? new List<InFolder30>();
            for (int i = 0; i < folders.Count; i++)
                result.Add((byte)(i + 1), folders[i].DocTransfer ?? new List<InDocTransfer30>());
            return result;
        }

        /// <summary>
        /// Файлы для БД ИПО по скачанным вложениям; образ PDF/A - если включена конвертация входящих файлов
        /// </summary>
        private static List<In_File> CreateInFiles(Dictionary<byte, List<InDocTransfer30>> docTransfers, List<PackageAttachment> attachments)
        {
            // The setting is read once per package. Every file is converted only when it equals
            // Convert.
            var convert = OpsInDb.Main.EnableInFilesConvertation == FilesConvertationType.Convert;
            var result = new List<In_File>();
            foreach (var folder in docTransfers)
            {
                foreach (var docTransfer in folder.Value)
                {
                    // The match on the transfer's reference id ignores case. The first attachment
                    // that matches supplies the id, local path and request service id.
                    var attachment = attachments.First(x => x.AttachName.EqualsIgnoreCase(docTransfer.Data.referenceid));
                    var file = new In_File
                    {
                        Folder_Num = folder.Key,
                        RealName = docTransfer.Name,
                        AttachName = attachment.AttachName,
                        AttachmentId = attachment.Id,
                        Size = new FileInfo(attachment.FilePath).Length,
                        CountEDS = docTransfer.Signatures?.Count ?? 0,
                        CertOwner = docTransfer.Signatures == null ? null : string.Join("; ", docTransfer.Signatures.Select(x => x.Signer)),
                        ServiceTag = false,
                        LocalPath = attachment.FilePath,
                        ServiceId = attachment.UserRequestServiceId,
                    };
                    // With conversion off, Conversion keeps its default value and no PDF copy is
                    // made.
                    if (convert)
                        ConvertToPdfA(file);
                    result.Add(file);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets Conversion to one of three results: not supported for unsuitable extensions,
        /// available on success, or error with the root message on failure. A conversion failure
        /// never escapes, so the file is still stored.
        /// </summary>
        private static void ConvertToPdfA(In_File file)
        {
            var ext = Path.GetExtension(file.RealName);
            if (!PdfAHelper.IsExtensionSuitable(ext))
            {
                file.Conversion = ConversionResult.ConversionNotSupported;
                return;
            }
            try
            {
                // A .pdf that is already PDF/A-1 or PDF/A-2 is kept without a separate PDF path.
                // Any other suitable file is converted and takes its real name with a .pdf
                // extension, so Letter.docx gives Letter.pdf.
                if (!ext.EqualsIgnoreCase(".pdf") || !PdfAHelper.IsPdfA1A2(file.LocalPath))
                {
                    file.LocalPdfPath = PdfAHelper.Convert(file.LocalPath, ext);
                    file.NamePdfA = Path.GetFileNameWithoutExtension(file.RealName) + ".pdf";
                }
                file.Conversion = ConversionResult.PDFA1FormatIsAvailable;
            }
            catch (Exception ex)
            {
                file.Conversion = ConversionResult.ConversionError;
                file.ErrorPdfA = ex.GetRootMessage();
                ReceiverLogger.Instance.Write($"Конвертация файла {file.RealName} в PDF/A: {file.ErrorPdfA}", nameof(ConvertToPdfA));
            }
        }

        /// <summary>
        /// Входящий документ для БД ИПО по пакету
        /// </summary>
        private static In_Message CreateInMessage(IncomePackage package, IncomingDocumentStatus status, RepeatTypeKind repeatType, string reason)
        {
            // Every field is read null-safely so the failure path can build a record from a
            // malformed package. When the header sender is missing, the package's From abonent and
            // name are used. Contents, author and type come from the helpers below only when the
            // envelope body exists, because those helpers do not check for null. The refusal date
            // is set only together with a reason.
            var envelop = package.Body?.Envelop;
            var document = envelop?.Body?.Document;
            return new In_Message
            {
                MessageGuid = envelop?.Msg_Id,
                DateSend = package.DateSentTs,
                PackageId = package.Id,
                ReceiveDate = package.DateInTs,
                SENDER_ID = envelop?.Header?.Sender?.Id ?? package.From?.IdAbonent,
                SENDER_NAME = envelop?.Header?.Sender?.Name ?? package.From?.Name,
                SENDER_ID_ABONENT = package.From?.IdAbonent,
                Reg_Number = document?.RegNumber?.Value ?? "не указан",
                Regdate = document?.RegNumber?.RegDate.GetDateTimeNullable(),
                Contents = envelop?.Body == null ? null : GetContents(package),
                Author = envelop?.Body == null ? null : GetCorrespSign(package),
                Confident = document?.Confident?.Value,
                Message_Type = envelop?.Body == null ? MessageType.Unknown.GetDescriptionV2() : GetMessageTypeInfo(package),
                Status = status,
                Refusal_Reason = reason,
                Refusal_Date = reason == null ? null : DateTime.Now,
                RepeatType = repeatType,
                Hidden = HiddenLevelKind.Видимый,
                IsOais = package.Body?.IsOAIS() ?? false,
            };
        }

        #endregion

        #region Сведения о документе

        /// <summary>
        /// Содержание основного документа (заголовок, иначе аннотация)
        /// </summary>
        public static string GetContentsForMainDocument(InDocument30 document)
        {
            // A title that is empty or only whitespace counts as missing, and the annotation is
            // used instead.
            return string.IsNullOrWhiteSpace(document.Title) ? document.Annotation : document.Title;
        }

        /// <summary>
        /// Содержание пакета: основной документ, иначе доп. материалы
        /// </summary>
        public static string GetContents(IncomePackage package)
        {
            // With no main document, the folder contents are joined with "; ". A body with neither
            // a document nor folders gives an empty string.
            var body = package.Body.Envelop.Body;
            if (body.Document != null)
                return GetContentsForMainDocument(body.Document);
            return string.Join("; ", (body.AddDocuments?.Folder ?? new List<InFolder30>()).Select(x => x.Contents));
        }

        /// <summary>
        /// Подписавший основной документ (первое должностное лицо автора)
        /// </summary>
        public static string GetCorrespSign(IncomePackage package)
        {
            // Takes the first author, then its first signing official. Any missing link along the
            // way returns null.
            return package.Body.Envelop.Body.Document?.Author?.FirstOrDefault()?.OrganizationWithSign?.OfficialPersonWithSign?.FirstOrDefault()?.Name?.Value;
        }

        /// <summary>
        /// Тип сообщения (по заголовку) и наличие доп. материалов
        /// </summary>
        public static string GetMessageTypeInfo(IncomePackage package)
        {
            var envelop = package.Body.Envelop;
            // Header type values outside MessageType become Unknown. The folder count is appended
            // only when a main document is also present: a document with 2 folders gives the type
            // description followed by "+ доп. материалы (2)", while folders alone give just the
            // type.
            var messageType = Enum.IsDefined(typeof(MessageType), envelop.Header.Msg_Type) ? (MessageType)envelop.Header.Msg_Type : MessageType.Unknown;
            var foldersCount = envelop.Body.AddDocuments?.Folder?.Count ?? 0;
            return envelop.Body.Document != null && foldersCount > 0
                ? $"{messageType.GetDescriptionV2()} + доп. материалы ({foldersCount})"
                : messageType.GetDescriptionV2();
        }

        /// <summary>
        /// Тип сообщения основного документа для записи о регистрации
        /// </summary>
        public static string GetMainDocumentString(IncomePackage package)
        {
            var msgType = package.Body.Envelop.Header.Msg_Type;
            // Only DocumentAnswer keeps its own description; every other header type is described
            // as Document.
            return msgType == (int)MessageType.DocumentAnswer ? MessageType.DocumentAnswer.GetDescriptionV2() : MessageType.Document.GetDescriptionV2();
        }

        /// <summary>
        /// Тип сообщения доп. материала для записи о регистрации
        /// </summary>
        public static string GetAddDocumentsString(IncomePackage package, InFolder30 folder)
        {
            // Joins the AddDocuments description with the folder kind text from
            // GetAddDocumentsType.
            return $"{MessageType.AddDocuments.GetDescriptionV2()}: {GetAddDocumentsType(folder.Add_Type)}";
        }

        /// <summary>
        /// Вид дополнительных материалов
        /// </summary>
        public static string GetAddDocumentsType(AddTypeKind addType)
        {
            switch (addType)
            {
                case AddTypeKind._0_ПриложениеДокумента:
                    return "приложение документа";
                case AddTypeKind._1_ИнформационноСправочныйХарактер:
                    return "информационно-справочный характер";
                case AddTypeKind._2_СсылкиНаДругиеДокументы:
                    return "ссылки на другие документы";
                default:
                    // Values without a case give the enum member name, or the number if it is not
                    // defined.
                    return addType.ToString();
            }
        }

        /// <summary>
        /// Комментарии к папке доп. материалов
        /// </summary>
        public static string GetAddDocumentsNotes(InFolder30 folder)
        {
            // Returns an empty string rather than null when the folder has no note.
            return folder.Note?.Value ?? string.Empty;
        }

        /// <summary>
        /// Документы, на которые ссылается i-я папка доп. материалов
        /// </summary>
        public static string GetReferredData(InEnvelop30Personal envelop, int i)
        {
            // Assumes that additional materials exist and that folder i is in range. The result
            // starts with a space and shows the number and date, with the date in its default text
            // form.
            var referred = envelop.Body.AddDocuments.Folder[i].Referred;
            if (referred?.RegNumber == null)
                return string.Empty;
            return $" № {referred.RegNumber.Value} от {referred.RegNumber.RegDate}";
        }

        /// <summary>
        /// Сведения о подписи файла
        /// </summary>
        public static string GetSignatureInfo(InSignature30 signature)
        {
            return $"Подписант: {signature.Signer}; дата подписи: {signature.SignTime}";
        }

        #endregion
    }
}
