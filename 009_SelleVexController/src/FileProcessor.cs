/*
 * Provides static file helpers for received packages. One writes a UTF-8 text summary of one
 * additional-materials folder into the application temp folder. Another writes a timestamped error
 * log. DownloadAttachmentsAsync fetches every attachment that an envelope's document transfers
 * point to into a freshly recreated RECEIVE folder, calling DownloadAttachmentAsync once per
 * transfer. It then writes each saved path back onto the matching PackageAttachment, so callers
 * read FilePath afterwards. ViewFileAsync writes a stored file to disk and opens it.
 */
using GarbeVio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelleVex.Extensions;
using SelleVex.GeneralViewModels;
using SelleVex.FormatSmdo;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using SelleVex.jalneLio;

namespace SelleVex.Controller
{
    public static class FileProcessor
    {
        /// <summary>
        /// Describes folder i of envelop.Body.AddDocuments and returns the written path; i is
        /// zero-based, so both the file name prefix and the printed ordinal use i + 1, and i = 0
        /// produces a name starting with "1_". A file left from an earlier run under the same name
        /// is deleted before writing.
        /// </summary>
        public static string CreateAddDocumentsInfoFile(string packageId, InEnvelop30Personal envelop, int i)
        {
            var fileName = string.Format("{0}_{1}", i + 1, "СМДО_Доп_материалы.txt");
            var addDocPath = Path.Combine(DirectoryExtensions.GetAppTempFolder(), fileName);
            if (File.Exists(addDocPath))
                File.Delete(addDocPath);
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("СЛУЖЕБНЫЙ ФАЙЛ СФОРМИРОВАН ИПО");
            stringBuilder.AppendLine("при разборе пакета СМДО");
            stringBuilder.AppendLine("packageId: " + packageId);
            stringBuilder.AppendLine("msg_id: " + envelop.Msg_Id);
            stringBuilder.AppendLine("------------------------------------");
            stringBuilder.AppendLine("СВЕДЕНИЯ О ДОПОЛНИТЕЛЬНЫХ МАТЕРИАЛАХ");
            stringBuilder.AppendLine("------------------------------------");
            stringBuilder.AppendLine(string.Format("Порядковый номер в пакете: {0}", i + 1));
            stringBuilder.AppendLine("Содержание: " + envelop.Body.AddDocuments.Folder[i].Contents);
            stringBuilder.AppendLine("Вид дополнительных материалов: " + DocFromAddresseProcessor.GetAddDocumentsType(envelop.Body.AddDocuments.Folder[i].Add_Type));
            stringBuilder.AppendLine("Комментарии:" + DocFromAddresseProcessor.GetAddDocumentsNotes(envelop.Body.AddDocuments.Folder[i]));
            stringBuilder.AppendLine("Ссылаются на документы:" + DocFromAddresseProcessor.GetReferredData(envelop, i));
            stringBuilder.AppendLine("Прикреплены файлы:");
            stringBuilder.AppendLine("");
            // A null DocTransfer list yields no file lines, and transfers whose Signatures is null
            // are skipped, so only signed files are listed, each described by its first signature.
            foreach (var docTransfer in envelop.Body.AddDocuments.Folder[i].DocTransfer ?? Enumerable.Empty<InDocTransfer30>())
                if (docTransfer.Signatures != null)
                    stringBuilder.AppendLine("  " + docTransfer.Name + Environment.NewLine + "    Файл подписан ЭЦП. " + DocFromAddresseProcessor.GetSignatureInfo(docTransfer.Signatures[0]));
            File.WriteAllText(addDocPath, stringBuilder.ToString(), System.Text.Encoding.UTF8);
            return addDocPath;
        }
        /// <summary>
        /// The file name uses the time down to seconds, so two failures logged into the same
        /// directory within one second share one name and the later write replaces the earlier log.
        /// </summary>
        public static void CreateErrorLog(string directoryPath, string messageGuid, string reason)
        {
            var now = DateTime.Now;
            var logBuilder = new StringBuilder();
            logBuilder.AppendLine("Модуль: " + Constants.SOFTWARE_VERSION);
            logBuilder.AppendLine("Дата: " + now.GetString("dd.MM.yyyy H:mm:ss"));
            logBuilder.AppendLine("msg_id: " + messageGuid);
            logBuilder.Append("Причина сбоя: " + reason);
            // Any write failure is swallowed so that logging never raises an exception to the
            // caller.
            try
            {
                File.WriteAllText(Path.Combine(directoryPath, "error_" + now.GetString("ddMMyyyy_HHmmss") + ".log"), logBuilder.ToString());
            }
            catch
            { }
        }
        public static async Task DownloadAttachmentsAsync(Dictionary<byte, List<InDocTransfer30>> dtc, IEnumerable<PackageAttachment> pas)
        {
            var saveFolder = Path.Combine(SharedSettings.FolderTemp, "RECEIVE");
            // The RECEIVE folder is emptied on each call so files from earlier packages do not
            // linger; if the delete fails it is ignored and CreateDirectory keeps the existing
            // folder.
            try
            {
                if (Directory.Exists(saveFolder))
                    Directory.Delete(saveFolder, true);
            }
            catch
            { }
            Directory.CreateDirectory(saveFolder);
            // Transfers from every byte key are flattened into one sequence and downloaded one
            // after another, since each download is awaited before the next starts.
            IEnumerable<InDocTransfer30> docTransfers = dtc.Values.SelectMany(x => x);
            foreach (var docTransfer in docTransfers)
            {
                // The match between AttachName and referenceid ignores case; the first transfer
                // without a match throws, and attachments already downloaded stay on disk with
                // their FilePath set.
                PackageAttachment attachment = pas.FirstOrDefault(x => x.AttachName.EqualsIgnoreCase(docTransfer.Data.referenceid));
                if (attachment == null)
                    throw new AttachmentNotFoundException("В пакете отсутствует вложение для файла '" + docTransfer.Name + "'");
                var pathToDownloadedAttachment = await DownloadAttachmentAsync(saveFolder, attachment);
                attachment.FilePath = pathToDownloadedAttachment;
            }
        }
        public static async Task<string> DownloadAttachmentAsync(string saveFolder, PackageAttachment attachment)
        {
            // The file is saved under the attachment Id, not its AttachName.
            var filePath = Path.Combine(saveFolder, attachment.Id);
            var clientResult = await HttpContext.DownloadAttachmentAsync(filePath, attachment.PackageId, attachment.Id, attachment.Size);
            Guid userRequestId;
            // The request is recorded and its id stored on the attachment before Completed is
            // checked, so a failed download is still logged and linked before the exception is
            // thrown.
            UserRequestRepository.Insert_In_DownloadFile(attachment.PackageId, clientResult.RequestUrl, clientResult.RequestJson, clientResult.RequestUrl, clientResult.ResponseJson, clientResult.ResponseCode, clientResult.AttachmentId, attachment.AttachName, out userRequestId);
            attachment.UserRequestServiceId = userRequestId;
            if (!clientResult.Completed)
                throw new Exception($"Вложение '{attachment.AttachName}' пакета {attachment.PackageId} не получено.");
            return filePath;
        }
        public static async Task<bool> ViewFileAsync(int fileId)
        {
            try
            {
                // The file is opened with the shell's default handler for its type; any failure in
                // writing or opening is shown as an error dialog with the root message, and false
                // is returned.
                var filePath = await In_File_Repository.DropOnDiskAsync(fileId, false);
                Process.Start(filePath);
                return true;
            }
            catch (Exception ex)
            {
                DialogFactory.ShowMessage("Просмотр файла:\r\n" + ex.GetRootMessage(), MelviliaMsgBoxFlags.Error, null);
                return false;
            }
        }
    }
}
