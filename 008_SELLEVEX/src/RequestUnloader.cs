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
            if (receipts?.FirstOrDefault() == null) return;



            if (Directory.Exists(SharedSettings.FolderExport) == false)
                Directory.CreateDirectory(SharedSettings.FolderExport);

            // Показать диалог выбора пути. Если выбор завершён, продолжить
            VistaFolderBrowserDialog vbd = new VistaFolderBrowserDialog();
            vbd.SelectedPath = SharedSettings.FolderExport + "\\";
            bool? dlgResult = vbd.ShowDialog();
            if (dlgResult == true)
            {
                // Подготовить базовую основу к будущей директории и создать её
                string dirMainFoldName = sf == SourceFolder.Out ? "Документ № " + regNum + " от " + docDate
                                                                : "Документ № (исх.) " + regNum + " от " + docDate;
                dirMainFoldName = dirMainFoldName.Replace('/', '_');
                string unloadMainFolder = Path.Combine(vbd.SelectedPath, dirMainFoldName);

                foreach (Receipt_ViewModel rec in receipts)
                {
                    // Создать текущую квитанция, плюс папка для запросов (если запрошено)
                    string dirFoldName = "Квитанция " + rec.Status?.Replace(":", "_")?.Replace(".", string.Empty);
                    string mainFolderPath = PrepareDirectory(unloadMainFolder, dirFoldName);

                    // Выгрузить запросы
                    List<UserRequest> requests = new List<UserRequest>();
                    if (sf == SourceFolder.Out)
                        requests = UserRequestRepository.GetByRecieptIdExOut(rec.Id, rec.PackageId, rec.MsgId);
                    if (sf == SourceFolder.In)
                        requests = UserRequestRepository.GetByPackageIdEx(rec.PackageId, rec.MsgId);
                    for (int i = 0; i < requests.Count; i++)
                    {
                        UserRequest req = requests[i];
                        string confirmCheckCommon = string.Empty;
                        string statusCheckResult = string.Empty;
                        if (((RequestKind)req.RequestTYPE) == RequestKind.SmdoMelvilia400_StatusReq)
                            statusCheckResult = req.ConfirmId;
                        else
                            confirmCheckCommon = req.ConfirmId;

                        RequestOutSending requestOS = new RequestOutSending(req.Id, req.IsError, req.RequestTYPE,
                                                                            req.RequestDATE, req.ErrorCode,
                                                                            req.ErrorText, confirmCheckCommon,
                                                                            statusCheckResult, req.UserIdMELVILIA,
                                                                            "", req.SenderId);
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
            string dirName = $"{num}-{request.RequestType.GetShortDescription()}";
            string unloadPath = string.Empty;
            switch (request.RequestType)
            {
                case RequestKind.SmdoMelvilia10_PingReq:         // 10
                case RequestKind.SmdoMelvilia100_Auth:           // 100
                case RequestKind.SmdoMelvilia200_2_Report_Req:   // 200
                case RequestKind.SmdoMelvilia220_Hello:          // 220
                case RequestKind.SmdoMelvilia400_StatusReq:      // 400
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName);
                        break;
                    }

                case RequestKind.SmdoMelvilia20_DeliveryResult:  // 20
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName + " " + request.FileAttachName);
                        break;
                    }

                case RequestKind.SmdoMelvilia30_BeFile:          // 30
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName + " " + request.FileAttachName);
                        break;
                    }

                case RequestKind.SmdoMelvilia410_BeFile_Ack:     // 410
                    {
                        unloadPath = PrepareDirectory(mainFolderPath, dirName + " " + request.FileAttachName);
                        break;
                    }

                case RequestKind.SmdoMelvilia430_AisFiles_Get:   // 430
                    {
                        string idFromAis = request.IdFromAisAnswer == "---" ? "" : request.IdFromAisAnswer;
                        unloadPath = sourceFolder == SourceFolder.Out ? PrepareDirectory(mainFolderPath, dirName + " " + idFromAis)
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
            UserRequest req = UserRequestRepository.GetByIdIncludeRequestData(requestId);
            if (req != null)
            {
                string unloadReqPath = Path.Combine(unloadPath, "Запрос.txt");
                string unloadAnsPath = Path.Combine(unloadPath, "Ответ.txt");

                switch (req.RequestTYPE)
                {
                    case RequestKind.SmdoMelvilia220_Hello:
                    case RequestKind.SmdoMelvilia430_AisFiles_Get:
                        {
                            File.WriteAllText(unloadReqPath, req.Request?.Url);
                            File.WriteAllText(unloadAnsPath, req.ErrorCode);
                            break;
                        }
                    default:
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
            if (string.IsNullOrEmpty(jsonStr) == false)
            {
                try
                {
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
            foreach (char c in Path.GetInvalidFileNameChars())
                sb.Replace(c, '_');
            string fullPath = Path.Combine(path, sb.ToString());

            if (Directory.Exists(fullPath))
            {
                sb.Append("_1");
                int counter = 1;
                fullPath = Path.Combine(path, sb.ToString());
                while (Directory.Exists(fullPath))
                {
                    counter++;
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(counter.ToString());
                    fullPath = Path.Combine(path, sb.ToString());
                }
            }
            Directory.CreateDirectory(fullPath);
            return fullPath;
        }

        #endregion ####################################################################################################
    }
}
