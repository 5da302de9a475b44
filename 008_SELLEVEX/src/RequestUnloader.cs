/*
 * Exports the stored request and response bodies of selected receipts into folders the user picks.
 * UnloadReceiptsCustom builds a document folder and a folder for each receipt. It loads that
 * receipt's requests by source folder and hands each one, wrapped in RequestOutSending, to
 * UnloadRequest. UnloadRequest names a numbered subfolder by request kind and lets
 * UnloadDataToFiles write Запрос.txt and Ответ.txt. Bodies that parse as JSON are written
 * indented, and others are written raw. PrepareDirectory cleans names and adds a numeric suffix,
 * so a new export never writes into an existing subfolder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using Ookii.Dialogs.Wpf;
using Newtonsoft.Json;
using SelleVex.Parameters;
using SelleVex.GeneralViewModels;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using GarbeVio;
using SELLEVEX.View.Windows;
using SelleVex.UI.MessageBox;
using SelleVex.Controller;

namespace SELLEVEX
{
    /// <summary>
    /// Класс для выгрузки запросов.
    /// </summary>
    static class RequestUnloader
    {
        #region Методы ##################################################################################################

        /// <summary>
        /// Выгрузить квитанции пользовательской выборки.
        /// </summary>
        /// <param name="sf">Папка-источник. Может быть только 'Out' или 'In'</param>
        public static void UnloadReceiptsCustom(SourceFolder sf, string regNum, string docDate,
                                                IEnumerable<Receipt_ViewModel> receipts)
        {
            // Exits when receipts is null or empty, or when its first element is null.
            if (receipts?.FirstOrDefault() == null) return;



            // The export folder is created so the browse dialog can start inside it.
            if (Directory.Exists(SharedSettings.FolderExport) == false)
                Directory.CreateDirectory(SharedSettings.FolderExport);

            // Показать диалог выбора пути. Если выбор завершён, продолжить
            VistaFolderBrowserDialog vbd = new VistaFolderBrowserDialog();
            vbd.SelectedPath = SharedSettings.FolderExport + "\\";
            bool? dlgResult = vbd.ShowDialog();
            if (dlgResult == true)
            {
                // Подготовить базовую основу к будущей директории и создать её
                string dirMainFoldName = sf == SourceFolder.Исходящие ? "Документ № " + regNum + " от " + docDate
                                                                : "Документ № (исх.) " + regNum + " от " + docDate;
                // A slash in the number would otherwise split the name into nested folders; for
                // example "12/3" becomes "12_3".
                dirMainFoldName = dirMainFoldName.Replace('/', '_');
                // The document folder itself is not made unique, so repeated exports land in the
                // same folder and only the subfolders get suffixes.
                string unloadMainFolder = Path.Combine(vbd.SelectedPath, dirMainFoldName);

                foreach (Receipt_ViewModel rec in receipts)
                {
                    // Создать текущую квитанция, плюс папка для запросов (если запрошено)
                    string dirFoldName = "Квитанция " + rec.Status?.Replace(":", "_")?.Replace(".", string.Empty);
                    string mainFolderPath = PrepareDirectory(unloadMainFolder, dirFoldName);

                    // Выгрузить запросы
                    List<UserRequest> requests = new List<UserRequest>();
                    // Only these two source folders load requests; any other value leaves the list
                    // empty and the receipt folder is left empty.
                    if (sf == SourceFolder.Исходящие)
                        requests = UserRequestRepository.GetByRecieptIdExOut(rec.Id, rec.PackageId, rec.MsgId);
                    if (sf == SourceFolder.Входящие)
                        requests = UserRequestRepository.GetByPackageIdEx(rec.PackageId, rec.MsgId);
                    for (int i = 0; i < requests.Count; i++)
                    {
                        UserRequest req = requests[i];
                        string confirmCheckCommon = string.Empty;
                        string statusCheckResult = string.Empty;
                        // ConfirmId goes into the status-check slot for kind 400 and into the
                        // common confirmation slot for every other kind.
                        if (req.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу)
                            statusCheckResult = req.ConfirmId;
                        else
                            confirmCheckCommon = req.ConfirmId;

                        RequestOutSending requestOS = new RequestOutSending(req.Id, req.IsError, req.RequestTYPE,
                                                                            req.RequestDATE, req.ErrorCode,
                                                                            req.ErrorText, confirmCheckCommon,
                                                                            statusCheckResult, req.UserIdMELVILIA,
                                                                            "", req.SenderId);
                        // The loop index becomes the folder prefix, so subfolders are numbered 0,
                        // 1, 2… in repository order.
                        UnloadRequest(sf, i, requestOS, mainFolderPath);
                    }
                }

                // Открыть папку
                Process.Start(unloadMainFolder);
            }
        }

        /// <summary>
        /// Выгрузить в папку определённый тип запроса.
        /// </summary>
        public static void UnloadRequest(SourceFolder sourceFolder, int num, RequestOutSending request,
                                         string mainFolderPath)
        {
            // The name is built as "<num>-<short description>", for example "3-…" for the fourth
            // request.
            string dirName = $"{num}-{request.RequestType.GetShortDescription()}";
            string unloadPath = string.Empty;
            switch (request.RequestType)
            {
                case RequestKind._010_создание_заявки_на_отправку_документа:         // 10
                case RequestKind._070_удаление_не_отправленного_на_обработку_пакета: // 70
                case RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку:           // 100
                case RequestKind._200_создание_пакета_с_квитанцией:   // 200
                case RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор:          // 220
                case RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу:      // 400
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName);
                        break;
                    }

                // Attachment-related kinds add the attachment name, so several files of the same
                // kind get distinct folders.
                case RequestKind._020_добавление_файла_к_документу:  // 20
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName + " " + request.FileAttachName);
                        break;
                    }

                case RequestKind._030_добавление_ЭЦП_к_документу:          // 30
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName + " " + request.FileAttachName);
                        break;
                    }

                case RequestKind._410_Получение_Вложения:     // 410
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName + " " + request.FileAttachName);
                        break;
                    }

                case RequestKind._430_подтверждение_получения_одного_пакета:   // 430
                    {
                        // For outgoing requests the answer id is added to the name, with "---"
                        // treated as no id; incoming ones use the plain name.
                        string idFromAis = request.IdFromAisAnswer == "---" ? "" : request.IdFromAisAnswer;
                        unloadPath = sourceFolder == SourceFolder.Исходящие ? PrepareDirectory(mainFolderPath, dirName + " " + idFromAis)
                                                                      : PrepareDirectory(mainFolderPath, dirName);
                        break;
                    }
            }

            UnloadDataToFiles(request.Id, unloadPath);
        }

        /// <summary>
        /// Начать запись данных в файлы.
        /// </summary>
        private static void UnloadDataToFiles(int requestId, string unloadPath)
        {
            // Request data is reloaded by id; if nothing is found, no files are written and the
            // folder stays empty.
            UserRequest req = UserRequestRepository.GetByIdIncludeRequestData(requestId);
            if (req != null)
            {
                string unloadReqPath = Path.Combine(unloadPath, "Запрос.txt");
                string unloadAnsPath = Path.Combine(unloadPath, "Ответ.txt");

                switch (req.RequestTYPE)
                {
                    // For these two kinds the request file holds the URL and the answer file holds
                    // ErrorCode instead of bodies.
                    case RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор:
                    case RequestKind._430_подтверждение_получения_одного_пакета:
                        {
                            File.WriteAllText(unloadReqPath, req.Request?.Url);
                            File.WriteAllText(unloadAnsPath, req.ErrorCode);
                            break;
                        }
                    default:
                        // If the formatted write throws, both files are rewritten with the raw
                        // text.
                        try
                        {
                            DropToDisc(unloadReqPath, req.Request?.Data);
                            DropToDisc(unloadAnsPath, req.Response?.Data);
                        }
                        catch
                        {
                            File.WriteAllText(unloadReqPath, req.Request?.Data);
                            File.WriteAllText(unloadAnsPath, req.Response?.Data);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Записать данные на диск. Возможна попытка сформатировать JSON.
        /// </summary>
        private static void DropToDisc(string path, string jsonStr)
        {
            // A null or empty body produces no file at all.
            if (string.IsNullOrEmpty(jsonStr) == false)
            {
                try
                {
                    // The text is parsed and then reserialized with indentation; any parse failure
                    // falls back to writing the original string.
                    dynamic stuff = JsonConvert.DeserializeObject(jsonStr);
                    string jsonFormat = JsonConvert.SerializeObject(stuff, Formatting.Indented);
                    File.WriteAllText(path, jsonFormat);
                }
                catch
                {
                    File.WriteAllText(path, jsonStr);
                }
            }
        }

        /// <summary>
        /// Подготовка директории. Наличие каталога фиксируется и выбирается соответствующий уникальный индекс для имени.
        /// </summary>
        public static string PrepareDirectory(string path, string mainFolderName)
        {
            StringBuilder sb = new StringBuilder(mainFolderName);
            // Every character that is invalid in a file name is replaced with '_'.
            foreach (char c in Path.GetInvalidFileNameChars())
                sb.Replace(c, '_');
            string fullPath = Path.Combine(path, sb.ToString());

            if (Directory.Exists(fullPath))
            {
                // Trace with "Name" taken: the name tries "Name_1". Each loop pass strips the old
                // counter's digits and appends the next one, so "Name_9" becomes "Name_10".
                sb.Append("_1");
                int counter = 1;
                fullPath = Path.Combine(path, sb.ToString());
                while (Directory.Exists(fullPath))
                {
                    sb.Remove(sb.Length - counter.ToString().Length, counter.ToString().Length);
                    counter++;
                    sb.Append(counter.ToString());
                    fullPath = Path.Combine(path, sb.ToString());
                }
            }
            // Creates the first free path and returns it for the caller to write into.
            Directory.CreateDirectory(fullPath);
            return fullPath;
        }

        #endregion ####################################################################################################
    }
}
