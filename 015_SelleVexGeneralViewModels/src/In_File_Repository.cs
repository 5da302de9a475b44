/*
 * Stores incoming files against incoming messages through the Entity Framework context and writes
 * their stored contents to disk so they can be opened or previewed. Each method opens and disposes
 * its own context, except where the caller passes one in and keeps ownership of it. The disk
 * methods read the row's filedata_id with raw SQL and the name and PDF/A fields through LINQ. They
 * then pass a block id and a file name to Bigger.ReadFromDbAsync and use the path it returns.
 * GetSafeFileName cleans and shortens names before they reach the disk; DropOnDiskAsync throws
 * when nothing can be written, while the two preview methods return null instead.
 */
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SelleVex.GeneralViewModels
{
    public static class In_File_Repository
    {
        /// <summary>
        /// Links the file to an existing incoming message and saves it; First throws
        /// InvalidOperationException when no message has msgId, so nothing is added in that case.
        /// </summary>
        public static void InsertSDM(int msgId, In_File file)
        {
            using(var db = new MelviliaDatabaseContext())
            {
                var message = db.In_Messages.First(x => x.Id == msgId);
                file.InMessage = message;
                db.In_Files.Add(file);
                db.SaveChanges();

                // The first SaveChanges gives FileData its Id, and only after that can
                // FirstBlockId point at it, which is why a second save is needed.
                file.FileData.FirstBlockId = file.FileData.Id;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Builds one view model per file row of the given messages, asking the database for at
        /// most 100 message ids per query so the IN list stays bounded.
        /// </summary>
        public static List<In_File_ViewModel> Select_ListV3(MelviliaDatabaseContext db, DateTime trackedDate, RegisteredMessage[] inMsgIds)
        {
            var result = new List<In_File_ViewModel>();
            var bs = 100;
            var skip = 0;
            // Every element of inMsgIds must carry a Message, since its Id is read here.
            var ids = inMsgIds.Select(x => x.Message.Id).ToArray();
            while (true)
            {
                var ti = ids.Skip(skip).Take(bs).ToArray();
                // With 250 ids the batches are 100, 100 and 50, and the check on the last line
                // ends the loop after the third. With exactly 200 ids, a third, empty batch stops
                // the loop here. With no ids the result is an empty list.
                if (ti.Length == 0) break;
                // The ids are integers joined into the SQL text, for example "5,8,13".
                var query = string.Join(",", ti);
                var selected = db.Database.SqlQuery<InFileSql>($"select * from in_file where InMessage_Id in ({query})").ToArray() ?? new InFileSql[0];
                for (int i = 0; i < selected.Length; i++)
                {
                    var f = selected[i];
                    result.Add(new In_File_ViewModel(f.InMessage_Id, f.Id, f.REAL_NAME, f.ATTACH_NAME, f.Size, f.CountEDS, f.EDS_CERTINFO, f.ServiceTag, f.FOLDER_NUM, f.BlocksCount, f.AttachmentId, f.Conversion, f.NamePdfA, f.ErrorPdfA));
                }
                skip += bs;
                if (ti.Length < bs) break;
            }
            return result;
        }

        /// <summary>
        /// Returns files whose message ReceiveDate lies between dateFrom and dateTo, both ends
        /// included, ordered by RealName.
        /// </summary>
        public static List<In_File> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo)
        {
            var result = new List<In_File>();
            var q = db.In_Files.Join(db.In_Messages,
                file => file.InMessage.Id,
                message => message.Id,
                (file, message) => new { file, message })
                .Where(h => h.message.ReceiveDate >= dateFrom && h.message.ReceiveDate <= dateTo).Select(h => h.file);
            result = q.OrderBy(x => x.RealName).ToList();
            return result;
        }

        /// <summary>
        /// Сбрасывает файл на диск во временную папку, устанавливает атрибут на чтение и возвращает путь 
        /// к распакованному файлу.
        /// </summary>
        /// <param name="inFileId">Идентификатор файла</param>
        /// <param name="markAsNomal">
        /// Устанавливает атрибут файла на чтение и запись, зачем? Выяснилось, что мы удаляем документ по кнопке "Удалить",
        /// если разарб не установил атрибут "на чтение", то в диалоге о том, что этот документ доступен другой программе,
        /// выпадает то что отобразилось у него на диске, типа:
        /// ".........билет 24.docx	
        /// станция "Заставская" - "Дыбенко".
        /// билет на 2 поездки". 
        /// Странно!
        /// Поэтому по умолчанию приму не докумануетированных флаг, чтобы было понятнее к чему он относится.
        /// </param>
        /// <returns>Полный путь к файлу, готовому к использованию </returns>
        public static async Task<string> DropOnDiskAsync(int inFileId, bool markAsNomal = true)
        {
            var res = default(string);
            TraceLogger.Instance.Write($"Сброс файла (id:{inFileId}) из БД ИПО на диск...", nameof(DropOnDiskAsync));

            // The context lives only for this call; the file is written while it is still open.
            using (var db = new MelviliaDatabaseContext())
            {
                // The raw query reads filedata_id, which the entity projection below does not
                // expose; when no row matches, an empty FileIdInfo leaves filedata_id null.
                var query = $"select filedata_id from in_file where id={inFileId}";
                var info = db.Database.SqlQuery<FileIdInfo>(query).FirstOrDefault() ?? new FileIdInfo();
                var q = from e in db.In_Files
                        where e.Id == inFileId
                        select e;

                var selectedFile = await q.Select(e => new { e.Id, e.RealName, }).FirstOrDefaultAsync();
                // Both the file row and its data id are required; otherwise ThrowNoFile raises, so
                // this method does not return null for a missing file.
                if (selectedFile != null && info.filedata_id.HasValue)
                {
                    if (!Directory.Exists(SharedSettings.FolderTemp)) Directory.CreateDirectory(SharedSettings.FolderTemp);
                    // The stored name is cleaned and cut to 50 characters before it is used on
                    // disk.
                    var safeFileName = GetSafeFileName(selectedFile.RealName);
                    res = await Bigger.ReadFromDbAsync(info.filedata_id.Value, safeFileName);
                    TraceLogger.Instance.Write($"Сброс файла (id:{inFileId}) на диск - успешно: '{res}'", nameof(DropOnDiskAsync));
                    // By default the written file gets Normal attributes; passing false makes it
                    // ReadOnly.
                    File.SetAttributes(res, markAsNomal ? FileAttributes.Normal : FileAttributes.ReadOnly);
                }
                else ThrowNoFile();
            }

            TraceLogger.Instance.Write($"Сброс файла на диск завершен", nameof(DropOnDiskAsync));
            return res;
        }

        /// <summary>
        /// Prefers the PDF/A copy and otherwise falls back to the original data only when RealName
        /// ends in ".pdf" in any letter case. For any other file it returns null without throwing.
        /// </summary>
        public static async Task<string> DropOnDiskForPreviewAsync(int inFileId, string unloadFolder)
        {
            var res = default(string);
            TraceLogger.Instance.Write($"Сброс файла (id:{inFileId}) из БД ИПО на диск...", nameof(DropOnDiskForPreviewAsync));
            using (var db = new MelviliaDatabaseContext())
            {
                var query = $"select filedata_id from in_file where id={inFileId}";
                var info = db.Database.SqlQuery<FileIdInfo>(query).FirstOrDefault() ?? new FileIdInfo();

                var q = db.In_Files
                    .Where(e => e.Id == inFileId)
                    .Select(e => new
                    {
                        e.Id,
                        e.RealName,
                        e.Conversion,
                        e.FileDataPdfAId,
                        e.NamePdfA,
                    });
                var file = await q.FirstOrDefaultAsync();
                if (file != null && file.FileDataPdfAId.HasValue)
                {
                    if (!Directory.Exists(SharedSettings.FolderTemp)) Directory.CreateDirectory(SharedSettings.FolderTemp);
                    // unloadFolder is created only when it is not blank.
                    if (!string.IsNullOrWhiteSpace(unloadFolder) && !Directory.Exists(unloadFolder)) Directory.CreateDirectory(unloadFolder);


                    // A random name is drawn and redrawn until no file of that name exists in
                    // unloadFolder. The name does not keep the original extension.
                    var pdfAName = Path.GetRandomFileName();
                    while (File.Exists(Path.Combine(unloadFolder, pdfAName)))
                        pdfAName = Path.GetRandomFileName();
                    res = await Bigger.ReadFromDbAsync(file.FileDataPdfAId.Value, pdfAName, unloadFolder);
                    TraceLogger.Instance.Write($"Сброс pdf файла (id:{inFileId}) на диск - успешно: '{res}'",
                        nameof(DropOnDiskForPreviewAsync));
                }
                else if (file != null && info.filedata_id.HasValue && Path.GetExtension(file.RealName).ToLower() == ".pdf")
                {
                    if (!Directory.Exists(SharedSettings.FolderTemp)) Directory.CreateDirectory(SharedSettings.FolderTemp);
                    if (!string.IsNullOrWhiteSpace(unloadFolder) && !Directory.Exists(unloadFolder)) Directory.CreateDirectory(unloadFolder);

                    var pdfName = Path.GetRandomFileName();
                    while (File.Exists(Path.Combine(unloadFolder, pdfName)))
                        pdfName = Path.GetRandomFileName();
                    res = await Bigger.ReadFromDbAsync(info.filedata_id.Value, pdfName, unloadFolder);
                    TraceLogger.Instance.Write($"Сброс файла (id:{inFileId}) на диск - успешно: '{res}'", nameof(DropOnDiskForPreviewAsync));
                }
            }

            TraceLogger.Instance.Write($"Сброс файла на диск завершен", nameof(DropOnDiskForPreviewAsync));
            return res;
        }

        /// <summary>
        /// Writes only the PDF/A copy, under its NamePdfA, to the location Bigger chooses by
        /// default, and returns null when the file has no PDF/A copy.
        /// </summary>
        public static async Task<string> DropPreviewFileOnDiskAsync(int inFileId, bool markAsNomal = true)
        {
            var res = default(string);
            TraceLogger.Instance.Write($"Сброс файла (id:{inFileId}) из БД ИПО на диск...", nameof(DropPreviewFileOnDiskAsync));
            using (var db = new MelviliaDatabaseContext())
            {
                var query = $"select filedata_id from in_file where id={inFileId}";
                var info = db.Database.SqlQuery<FileIdInfo>(query).FirstOrDefault() ?? new FileIdInfo();

                var q = db.In_Files
                    .Where(e => e.Id == inFileId)
                    .Select(e => new
                    {
                        e.Id,
                        e.RealName,
                        e.Conversion,
                        e.FileDataPdfAId,
                        e.NamePdfA,
                    });
                var selectedFile = await q.FirstOrDefaultAsync();
                if (selectedFile != null && selectedFile.FileDataPdfAId.HasValue)
                {
                    if (!Directory.Exists(SharedSettings.FolderTemp))
                        Directory.CreateDirectory(SharedSettings.FolderTemp);
                    // GetSafeFileName throws ArgumentNullException when NamePdfA is null or empty.
                    var safeFileName = GetSafeFileName(selectedFile.NamePdfA);
                    res = await Bigger.ReadFromDbAsync(selectedFile.FileDataPdfAId.Value, safeFileName);
                    TraceLogger.Instance.Write($"Сброс pdf файла (id:{inFileId}) на диск - успешно: '{res}'",
                        nameof(DropPreviewFileOnDiskAsync));
                }
            }

            TraceLogger.Instance.Write($"Сброс файла на диск завершен", nameof(DropPreviewFileOnDiskAsync));
            return res;
        }

        /// <summary>
        /// The message says the contents were not saved when the package was parsed or were removed
        /// by the database cleanup.
        /// </summary>
        static void ThrowNoFile()
        {
            throw new Exception("Невозможно открыть файл на просмотр, так как содержимое файла не удалось сохранить при разборе пакета либо было удалено в результате очистки базы данных ИПО.");
        }

        /// <summary>
        /// Экранирует невозможные для файловой системы символы(заменяет их на символ подчеркивания).
        /// По умолчанию максимальная длина имени файла не должна превышать 50 сиволов.
        /// </summary>
        /// <param name="sourceFileName">Исходное имя файла</param>
        /// <param name="maxLen">Максимальное количество символов в обнвленном имени файла</param>
        /// <returns></returns>
        public static string GetSafeFileName(string sourceFileName, int maxLen = 50)
        {
            // An empty name is rejected the same way as null.
            if (string.IsNullOrEmpty(sourceFileName))
                throw new ArgumentNullException(nameof(sourceFileName));
            if (maxLen <= 0)
                throw new ArgumentException("Максимальное количество символов не может быть меньше 1.");
            // режем невозможные симолы в имени файла
            var chars = Path.GetInvalidFileNameChars();
            // Surrounding spaces are trimmed before every character invalid in a file name is
            // replaced by an underscore, for example "report?.docx" becomes "report_.docx". Path
            // separators are among those characters, so no directory part survives.
            var sb = new StringBuilder(sourceFileName.Trim());
            foreach (var ch in chars)
            {
                sb.Replace(ch, '_');
            }
            string safeFileName = sb.ToString();
            // разбираем расширение
            var ext = Path.GetExtension(sb.ToString());
            // если его нет 
            if (string.IsNullOrEmpty(ext))
            {
                // обрезаем только само имя файла по длине
                if (safeFileName.Length > maxLen)
                {
                    // Without an extension the name is cut to maxLen - 1 characters; a
                    // 60-character name with maxLen 50 gives dif 11 and keeps 49 characters.
                    var dif = safeFileName.Length - maxLen + 1;
                    var pure = Path.GetFileNameWithoutExtension(safeFileName);
                    safeFileName = pure.Substring(0, pure.Length - dif) ?? "";
                }
            }
            else
            {
                //остальное не трогаем
                if (safeFileName.Length > maxLen)
                {
                    // With an extension the stem is shortened and "_" is put before the extension.
                    // Take a 60-character name ending in ".docx" with maxLen 50: dif is 11, the
                    // 55-character stem keeps 44 characters, and 44 + 1 + 5 gives exactly 50.
                    var dif = safeFileName.Length - maxLen + 1;
                    var pure = Path.GetFileNameWithoutExtension(safeFileName);
                    // Math.Max keeps Substring from failing when the extension alone is long; the
                    // stem then becomes empty, and the result can be longer than maxLen.
                    safeFileName = pure.Substring(0, Math.Max(0, pure.Length - dif)) + "_" + ext;
                }
            }
            return safeFileName;
        }

        public static async Task<In_File> FindByIdAsync(int id)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // AsNoTracking returns an entity the disposed context does not track; null when no
                // row has this id.
                var file = await db.In_Files.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
                return file;
            }
        }

        public static In_File TryGetById(int? id)
        {
            In_File result = null;
            // A null id returns null without opening a context; a missing row also gives null.
            if (id.HasValue)
                using (var db = new MelviliaDatabaseContext())
                {
                    result = db.In_Files.FirstOrDefault(x => x.Id == id.Value);
                }
            return result;
        }
    }
}
