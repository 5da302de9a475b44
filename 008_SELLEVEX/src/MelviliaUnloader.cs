/*
 * Exports the files of one received message from the local database into a folder named after the
 * package, then opens that folder. For a full unload it first reads the stored server responses
 * for the message, skipping acknowledgements, and collects every signature as a pair of attachment
 * reference and signature bytes. It then queries the message's file rows and writes each stored
 * attachment under a unique name next to its matching signatures. When the settings ask for both
 * forms, it also writes the archival PDF copy. Progress goes to UnloadTracer and problems go to
 * message boxes.
 */
using GarbeVio;
using SelleVex;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SELLEVEX
{
    internal static class MelviliaUnloader
    {
        public static async Task UnloadFilesInternalAsync(UnloadKind uk, int id, string packageId, string regNum, DateTime? regDate)
        {
            var unloadType = uk == UnloadKind.full ? "файлов и ЭЦП" : "файлов без ЭЦП";

            UnloadTracer.Write($"Выгрузка {unloadType} для полученного документа с рег. данными отправителя: исх. №{regNum} от {regDate?.ToShortDateString()}", "UnloadFilesInternalAsync");

            using (var db = new MelviliaDatabaseContext())
            {
                // Any earlier export of the same package is removed first, so the folder holds
                // only this unload's output.
                var saveFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", packageId);
                if (Directory.Exists(saveFolder))
                {
                    Directory.Delete(saveFolder, true);
                }
                Directory.CreateDirectory(saveFolder);

                var attachesAndSigs = new List<Tuple<string, byte[]>>();
                if (uk == UnloadKind.full)
                {
                    var docTransfers = new List<InDocTransfer30>();
                    try
                    {
                        // Only responses of the received-message type for this incoming message
                        // are read, and each one holds the package as JSON.
                        var urs = UserRequestRepository.GetPocoByMessageId(db, SourceFolder.Входящие, id).Where(x => x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу).ToArray();
                        if (urs.Length > 0)
                        {
                            foreach (var ur in urs)
                            {
                                var documentJson = ur.Response.Data;
                                var package = JsonConvert.DeserializeObject<IncomePackage>(documentJson);

                                // Квитанции не качаем
                                if (package.IsAck)
                                    continue;
                                // An envelope that carries an acknowledgement is skipped, just
                                // like a package flagged as one.
                                if (package.Body.Envelop?.Body?.Acknowledgement != null)
                                    continue;

                                var envelop = package.Body.Envelop;

                                if (envelop.Body.Document != null)
                                {
                                    // Each transfer may carry several signatures. All of them are
                                    // kept with the transfer's reference id, which is later
                                    // matched to the file's attachment name.
                                    docTransfers = envelop.Body.Document.DocTransfer;

                                    foreach (var dt in docTransfers)
                                    {
                                        for (int i = 0; i < dt.Signatures.Count; i++)
                                        {
                                            attachesAndSigs.Add(new Tuple<string, byte[]>(dt.Data.referenceid, dt.Signatures[i].Value));
                                        }
                                    }

                                    // Only the first response that holds a document is used; later
                                    // responses are not read.
                                    break;
                                }
                                else if (envelop.Body.AddDocuments?.Folder != null)//папка
                                {
                                    // For a folder package, the signatures of every folder's
                                    // transfers are gathered, and folders without transfers are
                                    // skipped.
                                    foreach (var f in envelop.Body.AddDocuments.Folder)
                                    {
                                        if (f.DocTransfer != null)
                                        {
                                            foreach (var dt in f.DocTransfer)
                                            {
                                                for (int i = 0; i < dt.Signatures.Count; i++)
                                                {
                                                    attachesAndSigs.Add(new Tuple<string, byte[]>(dt.Data.referenceid, dt.Signatures[i].Value));
                                                }
                                            }
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading signatures is logged and shown. The export then
                        // goes on with whatever pairs were collected before the failure.
                        string errMsg = ex.GetRootMessage();
                        UnloadTracer.Write(errMsg, "UnloadFilesInternalAsync");
                        errMsg.ShowError("Ошибка");
                    }
                }

                // The message id is passed as a query parameter. Each row gives the stored file's
                // name and data id and, where present, the PDF copy's name and data id.
                var gotFilesDatas = db.Database.SqlQuery<FileIdInfo>("select real_Name, NamePdfA, filedata_id, FileDataPdfAId, ATTACH_NAME from in_file where InMessage_Id={0}", id).ToArray();

                var anyFileStored = gotFilesDatas.Any(x => x.filedata_id != null);

                string unloadScopeText = !anyFileStored ? "Выгрузка не будет осуществлена" : "Выгрузка будет осуществлена частично";

                if (gotFilesDatas.Length > 0)
                {
                    // When any row lacks stored content the user is warned, but the loop still runs
                    // and may still write PDF copies.
                    if (gotFilesDatas.Any(x => x.filedata_id == null))
                    {
                        var msg = $"Содержимое некоторых файлов отсутствует в БД ИПО. {unloadScopeText}. Возможные причины:\r\n- очистка БД ИПО;\r\n- включенный в настройках ИПО параметр \"Удалять содержимое файлов в БД ИПО после успешной регистрации РК\".";
                        UnloadTracer.Write(msg, "UnloadFilesInternalAsync");
                        msg.ShowInfo("Информация");
                    }

                    foreach (var row in gotFilesDatas)
                    {
                        if (row.filedata_id != null)
                        {
                            // The name is reduced to its last part and checked to stay inside the
                            // folder. A clash adds a counter, so a second report.pdf becomes
                            // report_1.pdf, then report_2.pdf.
                            var filePath1 = GetFilePathInFolder(saveFolder, row.real_name);
                            for (int i = 1; File.Exists(filePath1); i++)
                            {
                                var fn = Path.GetFileNameWithoutExtension(row.real_name);
                                var fe = Path.GetExtension(row.real_name);
                                filePath1 = Path.Combine(saveFolder, $"{fn}_{i}{fe}");
                            }

                            UnloadTracer.Write($"Сброс файла '{row.ATTACH_NAME}' из БД ИПО на диск...", "UnloadFilesInternalAsync");

                            await Bigger.ReadFromDbAsync(row.filedata_id.Value, filePath1);
                            
                            UnloadTracer.Write($"Сброс файла '{row.ATTACH_NAME}' из БД ИПО на диск - успешно: '{filePath1}'", "UnloadFilesInternalAsync");

                            // Signatures are matched case-insensitively by attachment name; an
                            // attachment with no signatures gets only its data file.
                            var ss = attachesAndSigs.Where(f => f.Item1.EqualsIgnoreCase(row.ATTACH_NAME)).ToArray();
                            for (int i = 0; i < ss.Length; i++)
                            {
                                // filePath1 is already a full path, so Path.Combine returns it
                                // with the suffix attached. The first signature goes to
                                // 'a.pdf.sig', later ones to 'a.pdf.1.sig', 'a.pdf.2.sig' and so
                                // on.
                                string sigFilePath = i == 0 ? Path.Combine(saveFolder, filePath1 + ".sig") : Path.Combine(saveFolder, $"{filePath1}.{i}.sig");

                                UnloadTracer.Write($"Сброс файла ЭЦП {filePath1} из БД ИПО на диск...", "UnloadFilesInternalAsync");
                                File.WriteAllBytes(sigFilePath, ss[i].Item2);
                                UnloadTracer.Write($"Сброс файла ЭЦП {filePath1} из БД ИПО на диск - успешно: '{filePath1}.{i}.sig'", "UnloadFilesInternalAsync");
                            }
                        }

                        // The PDF copy is written only when it is stored and the setting asks for
                        // both forms, whether or not the original's content exists.
                        if (row.FileDataPdfAId != null && OpsInDb.Main.AttachFilesConvertation == AttachFilesType.Attach)
                        {
                            // The same name check and counter apply as for the original, so a PDF
                            // copy named like an already written file gets a suffix.
                            var filePath2 = GetFilePathInFolder(saveFolder, row.NamePdfA);
                            for (int i = 1; File.Exists(filePath2); i++)
                            {
                                var fn = Path.GetFileNameWithoutExtension(row.NamePdfA);
                                var fe = Path.GetExtension(row.NamePdfA);
                                filePath2 = Path.Combine(saveFolder, $"{fn}_{i}{fe}");
                            }

                            UnloadTracer.Write($"Сброс образа файла '{row.ATTACH_NAME}' из БД ИПО на диск...", "UnloadFilesInternalAsync");

                            await Bigger.ReadFromDbAsync((int)row.FileDataPdfAId, filePath2);

                            UnloadTracer.Write($"Сброс образа файла '{row.ATTACH_NAME}' из БД ИПО на диск - успешно: '{filePath2}'", "UnloadFilesInternalAsync");
                        }
                    }
                }
                else
                {
                    var msg = $"Содержимое файлов отсутствует в БД ИПО. {unloadScopeText}. Возможные причины:\r\n- очистка БД ИПО;\r\n- включенный в настройках ИПО параметр \"Удалять содержимое файлов в БД ИПО после успешной регистрации РК\".";
                    msg.ShowInfo("Информация");
                }

                // Process.Start on a folder path opens it in the shell. An export that wrote
                // nothing leaves no empty folder behind.
                if (Directory.GetFiles(saveFolder).Any())
                    Process.Start(saveFolder);
                else
                    Directory.Delete(saveFolder);
            }
        }

        /// <summary>
        /// Resolves fileName inside folder, keeping only its last path part. The folder is
        /// normalised to end with one separator, so a sibling such as 'Files\p1x' cannot pass the
        /// prefix test for 'Files\p1'. A name like '..' resolves to the parent, and an empty or
        /// null name resolves to the folder itself; both throw.
        /// </summary>
        private static string GetFilePathInFolder(string folder, string fileName)
        {
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(fullFolder, Path.GetFileName(fileName ?? string.Empty)));

            if (!fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase) || fullPath.Length == fullFolder.Length)
                throw new InvalidOperationException($"Недопустимое имя файла: '{fileName}'");

            return fullPath;
        }
    }
}
