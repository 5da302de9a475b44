/*
 * Verifies the detached signatures of an incoming package's document files and, when one fails,
 * decides whether to accept the package or refuse delivery. CheckPackageSignaturesAsync runs only
 * when a shared setting allows it. It calls CheckIncomingPackageEdsAsync, which writes each
 * signature to a temporary .p7s file beside its attachment, verifies it and stops at the first
 * failure, returning the file name, error text and certificate details. The caller then picks an
 * error code and message, shows a dialog or notice, and when the outcome is false calls
 * ProcessInvalidEdsDocument to store the message as refused and send an error receipt.
 */
using GarbeVio;
using SelleVex.Crypto;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using SelleVex.MelviliaDatabase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

namespace SelleVex.Controller
{
    internal static class EdsProcessor
    {
        /// <summary>
        /// Returns (receiveDenied, denyMessageId). It is (false, -1) when checking is off, when
        /// every signature verifies, or when the outcome below is true. Otherwise it is (true, id
        /// of the stored refused message). Attachments need FilePath set, because signature files
        /// are written next to it.
        /// </summary>
        public static async Task<Tuple<bool, int>> CheckPackageSignaturesAsync(IncomePackage package, string jsonContent, Dictionary<byte, List<InDocTransfer30>> docTransfersContainer, IEnumerable<PackageAttachment> attachments, List<In_File> inFilesToSave)
        {
            bool receiveDenied = false;
            int denyMessageId = -1;

            // With CheckDocInSigns off, no signature is read and the package passes.
            if (!SharedSettings.Current.CheckDocInSigns)
                return new Tuple<bool, int>(receiveDenied, denyMessageId);

            var res = await CheckIncomingPackageEdsAsync(docTransfersContainer, attachments);
            var errorFileName = res.Item1;
            var edsErrorText = res.Item2;
            var signInfo = res.Item3;

            // An empty file name means every signature verified, so nothing below runs.
            if (!string.IsNullOrEmpty(errorFileName))
            {
                var regNum = package.Body.Envelop.Body.Document?.RegNumber.Value;
                var regDat = package.Body.Envelop.Body.Document?.RegNumber.RegDate;
                // A missing registration number only changes the dialog wording to that for
                // additional material.
                var docType = string.IsNullOrWhiteSpace(regNum)
                    ? "входящего доп.материала к документу"
                    : "входящего документа";

                // Both bounds are exclusive, so a signature made at exactly CertValidFrom or
                // CertValidTo counts as outside the validity period.
                var isValidEcpSigDate = signInfo.SignTime > signInfo.CertValidFrom && signInfo.SignTime < signInfo.CertValidTo;
                // -21 stays the code for any text that matches neither case. For such text
                // dialogResult stays false, so the package is refused with an empty reason.
                var errCode = (short)-21;
                var answerErrorText = string.Empty;
                var dialogResult = false;
                // Cases are chosen by the verifier's exact message text, so any other wording,
                // including exception messages caught during verification, falls to default.
                switch (edsErrorText)
                {
                    case "ЭЦП недействительна":
                        errCode = -21;
                        answerErrorText = edsErrorText + "; Файл " + errorFileName + "; СОК " + signInfo.CertOwnerAndCompany + ", [" + signInfo.CertSerial + "]";

                        if (package.Body.IsOAIS())
                        {
                            // With manual registration on, the operator gets OK/Cancel, and a
                            // false result refuses the package. Otherwise only an information
                            // notice is shown.
                            if (OpsInDb.Main.OaisEnableManualRegistration)
                            {
                                var dialogErrorText = "Ошибка проверки ЭЦП входящего документа ОАИС №" + regNum + " от " + regDat + ".\r\n" +
                                                        edsErrorText + ".\r\n\r\n" +
                                                        "Идентификатор пакета: " + package.Id + ";\r\n" +
                                                        "Файл: " + errorFileName + ";\r\n" +
                                                        "СОК: " + signInfo.CertOwnerAndCompany + " [" + signInfo.CertSerial + "].\r\n\r\n" +
                                                        "Обработка документа будет продолжена.";

                                var notice = new NoticeInfo(ErrorCode.NOT_SPECIFIED, package.Id, regNum, regDat.GetDateTimeNullable(), PacketKind.Inc);

                                dialogResult = DialogFactory.ShowDialog(
                                                            dialogErrorText,
                                                            MelviliaMsgBoxButtonSet.OKCancel,
                                                            MelviliaMsgBoxFlags.Error,
                                                            notice);
                            }
                            else
                            {
                                var dialogErrorText = "Ошибка проверки ЭЦП входящего документа ОАИС №" + regNum + " от " + regDat + ".\r\n" +
                                                        edsErrorText + ".\r\n\r\n" +
                                                        "Идентификатор пакета: " + package.Id + ";\r\n" +
                                                        "Файл: " + errorFileName + ";\r\n" +
                                                        "СОК: " + signInfo.CertOwnerAndCompany + " [" + signInfo.CertSerial + "].\r\n\r\n" +
                                                        "Обработка документа будет продолжена.";

                                var notice = new NoticeInfo(ErrorCode.NOT_SPECIFIED, package.Id, regNum, regDat.GetDateTimeNullable(), PacketKind.Inc);

                                DialogFactory.ShowMessage(
                                                            dialogErrorText,
                                                            MelviliaMsgBoxFlags.Information,
                                                            null,
                                                            notice);
                                // The notice has no choice to make, so the outcome is forced to
                                // accept.
                                dialogResult = true;
                            }
                        }
                        else
                        {
                            // Non-OAIS packages show Msg_Id rather than package.Id as the
                            // identifier. Yes keeps the package with a normal delivery receipt,
                            // and No refuses it with an error receipt.
                            var dialogErrorText = "Ошибка проверки ЭЦП " + docType + " №" + regNum + " от " + regDat + ".\r\n" +
                                                edsErrorText + ".\r\n\r\n" +
                                                "Идентификатор пакета: " + package.Body.Envelop.Msg_Id + ";\r\n" +
                                                "Файл: " + errorFileName + ";\r\n" +
                                                "СОК: " + signInfo.CertOwnerAndCompany + " [" + signInfo.CertSerial + "].\r\n\r\n" +
                                                "Следует сформировать квитанцию о доставке? Иначе будет создана квитанция об ошибке.";

                            dialogResult = DialogFactory.ShowDialogThreaded(dialogErrorText, MelviliaMsgBoxButtonSet.YesNo);

                            // The answer is traced so the operator's decision can be found in the
                            // log later.
                            var button = dialogResult ? "Да" : "Нет";
                            LoggerBase<TraceLogger>.Instance.Write("Ошибка проверки ЭЦП входящего документа: ЭЦП недействительна.", nameof(CheckPackageSignaturesAsync));
                            LoggerBase<TraceLogger>.Instance.Write("Следует сформировать квитанцию о доставке? (Нет - об ошибке). Для - №" + regNum + " от " + regDat + ", id: " + package.Body.Envelop.Msg_Id, nameof(CheckPackageSignaturesAsync));
                            LoggerBase<TraceLogger>.Instance.Write("Выбрано - " + button, nameof(CheckPackageSignaturesAsync));
                        }

                        break;
                    case "Срок действия сертификата истек или еще не начался":
                        errCode = -23;
                        // The text is reworded only when the signing time itself lies outside the
                        // certificate period. Otherwise the verifier's message stands, and the
                        // shown dates and signing time let the reader compare them.
                        if (!isValidEcpSigDate)
                            edsErrorText = "На момент создания ЭЦП срок действия сертификата истёк или не наступил";
                        answerErrorText = edsErrorText + "; Файл " + errorFileName + "; СОК " + signInfo.CertOwnerAndCompany + ", [" + signInfo.CertSerial + "], " +
                                            $"действителен с {signInfo.CertValidFrom} по {signInfo.CertValidTo}; " + $"Дата создания ЭЦП {signInfo.SignTime}";

                        // For OAIS packages no dialog is shown in this case, so dialogResult stays
                        // false and the package is refused below.
                        if (package.Body.IsOAIS())
                        {
                            if (OpsInDb.Main.OaisEnableManualRegistration)
                            {
                            }
                        }
                        else
                        {
                            // Same Yes/No choice as for an invalid signature, with the certificate
                            // period and signing time added.
                            var dialogErrorText = "Ошибка проверки ЭЦП " + docType + " №" + regNum + " от " + regDat + ".\r\n" +
                                                    edsErrorText + "\r\n\r\n" +
                                                    "Идентификатор пакета: " + package.Body.Envelop.Msg_Id + ";\r\n" +
                                                    "Файл: " + errorFileName + ";\r\n" +
                                                    $"СОК: {signInfo.CertOwnerAndCompany} [{signInfo.CertSerial}], действителен с {signInfo.CertValidFrom} по {signInfo.CertValidTo};\r\n" +
                                                    $"Дата создания ЭЦП: {signInfo.SignTime}.\r\n\r\n" +
                                                    "Следует сформировать квитанцию о доставке? Иначе будет создана квитанция об ошибке.";

                            dialogResult = DialogFactory.ShowDialogThreaded(dialogErrorText, MelviliaMsgBoxButtonSet.YesNo);

                            var button = dialogResult ? "Да" : "Нет";
                            LoggerBase<TraceLogger>.Instance.Write("Ошибка проверки ЭЦП входящего документа: ЭЦП недействительна.", nameof(CheckPackageSignaturesAsync));
                            LoggerBase<TraceLogger>.Instance.Write("Следует сформировать квитанцию о доставке? (Нет - об ошибке). Для - №" + regNum + " от " + regDat + ", id: " + package.Body.Envelop.Msg_Id, nameof(CheckPackageSignaturesAsync));
                            LoggerBase<TraceLogger>.Instance.Write("Выбрано - " + button, nameof(CheckPackageSignaturesAsync));
                        }

                        break;
                    default:
                        break;
                }

                // documentDirectory is passed as null; the caller's files and JSON go into the
                // stored refused message.
                if (!dialogResult)
                {
                    var denyMessageId2 = ProcessInvalidEdsDocument(package, jsonContent, null, inFilesToSave, answerErrorText, errCode);
                    denyMessageId = denyMessageId2;
                    receiveDenied = true;
                }
            }

            return new Tuple<bool, int>(receiveDenied, denyMessageId);
        }

        /// <summary>
        /// Returns (failing file name, error text, sign info). On success both strings are empty,
        /// and the sign info is that of the last signature read, or an empty SignInfoNew if there
        /// were none. Transfers with null Signatures are skipped, but each transfer still needs a
        /// matching attachment.
        /// </summary>
        public static async Task<Tuple<string, string, SignInfoNew>> CheckIncomingPackageEdsAsync(Dictionary<byte, List<InDocTransfer30>> docTransfersContainer,
            IEnumerable<PackageAttachment> attachments)
        {
            try
            {
                var result = string.Empty;
                string errorText;
                SignInfoNew signInfo;

                errorText = string.Empty;
                signInfo = new SignInfoNew();
                // All lists in the container are merged, so every transfer is checked regardless
                // of its key.
                var docTransfers = docTransfersContainer.Values.SelectMany(x => x).ToList();

                foreach (var docTransfer in docTransfers)
                {
                    // Attachments are matched to referenceid ignoring case; with duplicates the
                    // first one wins.
                    var at = attachments.FirstOrDefault(x => x.AttachName.EqualsIgnoreCase(docTransfer.Data.referenceid));

                    if (at == null)
                        throw new AttachmentNotFoundException("В пакете отсутствует вложение для файла '" + docTransfer.Name + "'");

                    if (docTransfer.Signatures == null)
                        continue;

                    for (var i = 0; i < docTransfer.Signatures.Count; i++)
                    {
                        var signature = docTransfer.Signatures[i];
                        var isError = false;

                        // The index keeps several signatures of one file apart. For example, the
                        // second signature of doc.pdf becomes doc.pdf.1.p7s.
                        var sigFilePath = $"{at.FilePath}.{i}.p7s";
                        var sigStr = Convert.ToBase64String(signature.Value);
                        var sigArr = Convert.FromBase64String(sigStr);
                        File.WriteAllBytes(sigFilePath, sigArr);
                        // Certificate details are read before verification, so a returned failure
                        // carries the details of the signature that failed.
                        signInfo = CriptoUtils.GetSignInfoBySigFile(sigFilePath);

                        try
                        {
                            // A non-empty string from the verifier is the failure message; an
                            // empty one means this signature passed.
                            var verifyError = await CriptoUtils.VerifySigAsync(at.FilePath, sigFilePath, AppCommandArgs.UseEdAgent);
                            if (!string.IsNullOrEmpty(verifyError))
                            {
                                result = docTransfer.Name;
                                errorText = verifyError;
                                isError = true;

                                // Returning here still runs the finally block, so the temporary
                                // file is removed.
                                return new Tuple<string, string, SignInfoNew>(result, errorText, signInfo);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception during verification counts as a failure, with its root
                            // message as the error text.
                            result = docTransfer.Name;
                            errorText = ex.GetRootMessage();
                            isError = true;
                        }
                        finally
                        {
                            // Runs on every path out of the try, so no .p7s file is left beside
                            // the attachment after its check.
                            sigFilePath.Delete();
                        }

                        if (isError)
                            return new Tuple<string, string, SignInfoNew>(result, errorText, signInfo);
                    }
                }

                // Reached only when no signature failed.
                return new Tuple<string, string, SignInfoNew>(result, errorText, signInfo);
            }
            catch (Exception ex)
            {
                // Every error, including a missing attachment, reaches the caller as a plain
                // Exception with the method name prepended.
                throw new Exception($"CheckIncomingPackageEdsAsync: {ex.GetRootException()}");
            }
        }

        /// <summary>
        /// Stores the package as a message refused with reason and errCode, sends an error delivery
        /// receipt when needed, and returns the new message id.
        /// </summary>
        static int ProcessInvalidEdsDocument(IncomePackage package, string jsonContent, DirectoryInfo documentDirectory, List<In_File> inFilesToSave, string reason, short errCode)
        {
            // Checked before the insert below, so the record being added cannot make this arrival
            // look repeated.
            var repeatType = In_Message_Repository.CheckExistance(
                package.Body.Envelop.Msg_Id,
                package.Body.Envelop.Header.Sender.Id);

            // Missing document data falls back to null fields, or to the fixed text for the
            // registration number.
            var in_Message = new In_Message
            {
                MessageGuid = package.Body.Envelop.Msg_Id,
                DateSend = package.DateSentTs,
                PackageId = package.Id,
                ReceiveDate = package.DateInTs,
                SENDER_ID = package.Body.Envelop.Header.Sender.Id,
                SENDER_NAME = package.Body.Envelop.Header.Sender.Name,
                SENDER_ID_ABONENT = package.From.IdAbonent,
                Reg_Number = package.Body.Envelop.Body.Document?.RegNumber.Value ?? "не указан",
                Regdate = package.Body.Envelop.Body.Document?.RegNumber.RegDate.GetDateTimeNullable(),
                Contents = DocFromAddresseProcessor.GetContents(package),
                Author = DocFromAddresseProcessor.GetCorrespSign(package),
                Confident = package.Body.Envelop.Body.Document?.Confident.Value,
                Message_Type = DocFromAddresseProcessor.GetMessageTypeInfo(package),
                Status = IncomingDocumentStatus._30_RefusedDelivery,
                Refusal_Reason = reason,
                Refusal_Date = DateTime.Now,
                RepeatType = repeatType,
                Hidden = HiddenLevelKind.Видимый,
            };

            // The saved files and raw JSON are stored together with the message record.
            var msgId = In_Message_Repository.Insert(in_Message, inFilesToSave, jsonContent);
            
            // Looks for an earlier receipt with the same message, sender, error code and status
            // 400.
            var receiptExists = Out_Receipt_Repository.CheckExistance(
                package.Body.Envelop.Msg_Id,
                package.Body.Envelop.Header.Sender.Id,
                0,
                errCode,
                MessageStatus._400_DeliveredToAddresseeError);

            // A receipt goes out for a first arrival, or for a repeat that has no such receipt
            // yet. A repeated package already answered with this error gets no second one.
            if (((repeatType == RepeatTypeKind.Поступил_впервые) || (!receiptExists)))
            {
                var receiptSender = new ReceiptSender(package.From.IdAbonent);

                // Sends an about-delivery receipt with status 400, the error code and the reason
                // text, addressed back to the sending abonent.
                receiptSender.CreateReceiptStandart(
                     LoggerType.usrsnd_log,
                     ReceiptType.ABOUT_DELIVERY,
                     MessageStatus._400_DeliveredToAddresseeError,
                     true,
                     package.DateInTs,
                     msgId,
                     0,
                     errCode,
                     package.Body.Envelop.Header.Sender.Id,
                     package.Body.Envelop.Header.Sender.Name,
                     package.Body.Envelop.Msg_Id,
                     package.Body.Envelop.Body?.Document?.RegNumber?.Value,
                     package.Body.Envelop.Body?.Document?.RegNumber?.RegDate.GetDateTimeNullable(),
                     reason,
                     null, null, package.Id);
            }

            return msgId;
        }
    }
}
