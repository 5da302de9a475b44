/*
 * Exports the chosen message folders for a date range into Excel workbooks under the logs folder.
 * UnloadData walks the fixed folder table and asks GetRows for each selected folder's rows, whose
 * first row is always a header. It then drives Excel through COM to write either one workbook with
 * a sheet per folder or one workbook per folder. GetRows refreshes a shared singleton list for the
 * folder kind from the database and filters it: incoming lists by status through InFolderStatuses
 * and outgoing addressees through OutFolderStatuses. Registered incoming rows and outgoing
 * addressees are also split by IsOaisSender against the adminProc flag.
 */
using GarbeVio;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelleVex.Controller
{
    /// <summary>
    /// Выгрузка папок за период в Excel (LOGS\UnloadExcel): лист на папку, в один файл или в файл на папку
    /// </summary>
    public static class DataUnloader
    {
        /// <summary>
        /// Column titles for outgoing rows. The order must match the nine-value arrays built in the
        /// default branch of GetRows.
        /// </summary>
        private static readonly object[] OutHeader = { "Рег. номер", "Дата", "Содержание", "Адресат", "Код СМДО", "Состояние", "Дата доставки", "Вх. номер адресата", "Дата регистрации" };
        /// <summary>
        /// Column titles for incoming rows. The order must match the nine-value arrays built in
        /// InRows.
        /// </summary>
        private static readonly object[] InHeader = { "Исх. номер", "Дата", "Отправитель", "Код СМДО", "Содержание", "Получен", "Тип сообщения", "Состояние", "Причина отказа" };

        /// <summary>
        /// Folder kinds that can be exported, each with the text used both as sheet name and in
        /// per-folder file names. A requested kind that is missing here is never exported.
        /// </summary>
        private static readonly Dictionary<LogicFolderKind, string> FolderNames = new Dictionary<LogicFolderKind, string>
        {
            { LogicFolderKind.Out_AllSent, "Исх. Все отправленные" },
            { LogicFolderKind.Out_AllSentNotDelivered, "Исх. Не доставленные" },
            { LogicFolderKind.Out_AllSentDeliveredDispatcher, "Исх. Дост. маршрутизатору" },
            { LogicFolderKind.Out_AllSentDeliveredDispatcherError, "Исх. Марш. с ошибкой" },
            { LogicFolderKind.Out_AllSentDeliveredAddressee, "Исх. Дост. адресату" },
            { LogicFolderKind.Out_AllSentDeliveredAddresseeError, "Исх. Адресат с ошибкой" },
            { LogicFolderKind.Out_AllSentRegistered, "Исх. Зарегистрированные" },
            { LogicFolderKind.Out_AllSentRefused, "Исх. Отказано в рег." },
            { LogicFolderKind.In_ToRegister, "Вх. Для регистрации" },
            { LogicFolderKind.In_Registered, "Вх. Зарегистрированные" },
            { LogicFolderKind.In_RefusedDelivery, "Вх. Отказано в доставке" },
            { LogicFolderKind.In_RefusedRegistration, "Вх. Отказано в рег." },
            { LogicFolderKind.In_ErrorDocuments, "Вх. Сбойные документы" },
            { LogicFolderKind.In_ErrorReceipts, "Вх. Сбойные квитанции" },
        };

        /// <summary>
        /// The dateOut bounds apply to outgoing folders and the dateIn bounds to incoming ones.
        /// adminProc decides which senders or addressees are kept (see IsOaisSender).
        /// </summary>
        public static void UnloadData(HashSet<LogicFolderKind> folderList, bool oneFile, bool adminProc,
            DateTime dateOutFrom, DateTime dateOutTo, DateTime dateInFrom, DateTime dateInTo)
        {
            // Each entry pairs a sheet name with its rows. All rows are gathered first, so the
            // database context is disposed before any COM work starts.
            var sheets = new List<KeyValuePair<string, List<object[]>>>();
            using (var db = new MelviliaDatabaseContext())
            {
                // Iterating FolderNames rather than folderList keeps the sheet order of this table
                // and drops kinds that have no name.
                foreach (var folder in FolderNames.Keys.Where(folderList.Contains))
                    sheets.Add(new KeyValuePair<string, List<object[]>>(FolderNames[folder], GetRows(db, folder, adminProc, dateOutFrom, dateOutTo, dateInFrom, dateInTo)));
            }
            // If none of the requested kinds is known, no folder is created and Excel is never
            // started.
            if (sheets.Count == 0)
                return;

            // CreateDirectory does nothing when the folder already exists.
            var unloadFolder = Path.Combine(SharedSettings.FolderLogs, "UnloadExcel");
            Directory.CreateDirectory(unloadFolder);
            // A timestamp to the second keeps separate runs from overwriting each other. For
            // example, 9 seconds past 14:05 gives a name ending in _140509.xlsx.
            var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

            // GetTypeFromProgID with true throws if Excel is not registered. This happens before
            // the try, so there is then no instance to quit.
            var excel = (Excel._Application)Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application", true));
            try
            {
                // Without alerts, Excel does not stop to ask questions, such as whether to replace
                // a file with the same name on SaveAs.
                excel.DisplayAlerts = false;
                // In per-folder mode each sheet becomes its own single-sheet workbook named after
                // the folder.
                if (oneFile)
                    SaveWorkbook(excel, sheets, Path.Combine(unloadFolder, $"Выгрузка_{stamp}.xlsx"));
                else
                    foreach (var sheet in sheets)
                        SaveWorkbook(excel, new[] { sheet }.ToList(), Path.Combine(unloadFolder, $"{sheet.Key}_{stamp}.xlsx"));
            }
            finally
            {
                // Runs whether or not a save threw: Excel is quit and the application COM
                // reference is released.
                excel.Quit();
                Marshal.ReleaseComObject(excel);
            }
        }

        private static void SaveWorkbook(Excel._Application excel, List<KeyValuePair<string, List<object[]>>> sheets, string path)
        {
            // Must be set before Workbooks.Add so that the new workbook has exactly one sheet per
            // entry, ready to be indexed below.
            excel.SheetsInNewWorkbook = sheets.Count;
            var workbook = excel.Workbooks.Add();
            for (int i = 0; i < sheets.Count; i++)
            {
                // Excel collections are 1-based, so list entry i goes to sheet i+1.
                var worksheet = (Excel.Worksheet)workbook.Sheets[i + 1];
                worksheet.Name = sheets[i].Key;
                var rows = sheets[i].Value;
                // List row r and column c go to cell (r+1, c+1), so the header lands in row 1. For
                // example, the third value of the second data row goes to cell (3, 3).
                for (int r = 0; r < rows.Count; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        worksheet.Cells[r + 1, c + 1] = rows[r][c];
            }
            // Close(false) skips any further save prompt, since the file was just saved.
            workbook.SaveAs(path);
            workbook.Close(false);
        }

        /// <summary>
        /// Each branch refreshes the singleton list for its kind and returns a header row followed
        /// by data rows. Incoming kinds use the dateIn bounds and outgoing kinds use the dateOut
        /// bounds.
        /// </summary>
        private static List<object[]> GetRows(MelviliaDatabaseContext db, LogicFolderKind folder, bool adminProc,
            DateTime dateOutFrom, DateTime dateOutTo, DateTime dateInFrom, DateTime dateInTo)
        {
            switch (folder)
            {
                // The three not-registered kinds share one list, which is refreshed on each call,
                // and differ only in the statuses they keep.
                case LogicFolderKind.In_ToRegister:
                case LogicFolderKind.In_RefusedDelivery:
                case LogicFolderKind.In_RefusedRegistration:
                    UnloadListInNotRegistered.Instance.Refresh(db, dateInFrom, dateInTo, adminProc);
                    return InRows(UnloadListInNotRegistered.Instance.Data.Where(x => InFolderStatuses(folder).Contains(x.Status)));
                case LogicFolderKind.In_Registered:
                    UnloadListInRegistered.Instance.Refresh(db, dateInFrom, dateInTo);
                    // With adminProc true, only senders passing IsOaisSender are kept; with false,
                    // only the rest.
                    return InRows(UnloadListInRegistered.Instance.Data.Where(x => adminProc == IsOaisSender(x.SenderCode)));
                case LogicFolderKind.In_ErrorDocuments:
                    UnloadListInErrorDocuments.Instance.Refresh(db, dateInFrom, dateInTo);
                    // Error documents have their own four-column layout instead of InHeader.
                    return new[] { new object[] { "Пакет", "Получен", "Повторность", "Причина" } }
                        .Concat(UnloadListInErrorDocuments.Instance.Data.Select(x => new object[] { x.PackageId, x.ReceiveDate, x.RepeatType.ToString(), x.Reason })).ToList();
                // Error receipts have their own eight-column layout.
                case LogicFolderKind.In_ErrorReceipts:
                    UnloadListInErrorReceipts.Instance.Refresh(db, dateInFrom, dateInTo);
                    return new[] { new object[] { "Пакет", "Получена", "Отправитель", "Код СМДО", "Номер документа", "Код ошибки", "Результат", "Причина" } }
                        .Concat(UnloadListInErrorReceipts.Instance.Data.Select(x => new object[] { x.PackageId, x.ReceiveDate, x.SenderName, x.SenderCode, x.RegNumber, x.ErrorCodeStr, x.AckResult, x.Reason })).ToList();
                // Only the outgoing kinds of FolderNames reach this branch.
                default:
                    // With no current provider or no available cards, an empty card list is passed
                    // to Refresh.
                    var cards = Hatiko.CurrentProvider?.AvailableCards?.Select(x => x.Isn).ToList() ?? new List<int>();
                    UnloadListOutAllSent.Instance.Refresh(db, dateOutFrom, dateOutTo, cards);
                    var statuses = OutFolderStatuses(folder);
                    var rows = new List<object[]> { OutHeader };
                    // One row per matching addressee, not per document. A document with three
                    // matching addressees gives three rows that repeat its number, date and
                    // contents. A null status set keeps every status.
                    foreach (var doc in UnloadListOutAllSent.Instance.Data)
                        foreach (var addressee in doc.AddresseeList.Where(x => adminProc == IsOaisSender(x.SmdoCode) && (statuses == null || statuses.Contains(x.SmdoStatusCode))))
                            rows.Add(new object[] { doc.RegNum, doc.DocDate, doc.Contents, addressee.Name, addressee.SmdoCode, addressee.SmdoStatus,
                                addressee.DeliveryDate, addressee.RegNum, addressee.RegDate });
                    return rows;
            }
        }

        private static List<object[]> InRows(IEnumerable<DocIn> documents)
        {
            return new[] { InHeader }.Concat(documents.Select(x => new object[]
            {
                x.RegNumber, x.Regdate, x.SenderName, x.SenderCode, x.Contents, x.ReceiveDate, x.MessageType, x.Status.ToString(), x.RefusalReason
            })).ToList();
        }

        /// <summary>
        /// True when the code starts with "AP" or equals "Orgoais", both ignoring case. Callers
        /// keep a row when this result equals adminProc.
        /// </summary>
        private static bool IsOaisSender(string smdoCode)
        {
            return smdoCode.StartsWithIgnoreCase("AP") || smdoCode.EqualsIgnoreCase("Orgoais");
        }

        /// <summary>
        /// In_ToRegister falls to the default branch and keeps both delivered statuses, confirmed
        /// or not.
        /// </summary>
        private static IncomingDocumentStatus[] InFolderStatuses(LogicFolderKind folder)
        {
            switch (folder)
            {
                case LogicFolderKind.In_RefusedDelivery:
                    return new[] { IncomingDocumentStatus._30_RefusedDelivery };
                case LogicFolderKind.In_RefusedRegistration:
                    return new[] { IncomingDocumentStatus._40_RefusedRegistration };
                default:
                    return new[] { IncomingDocumentStatus._10_DeliveredNotConfirmed, IncomingDocumentStatus._20_DeliveredAndConfirmed };
            }
        }

        /// <returns>Состояния адресатов папки; null - все</returns>
        private static MessageStatus[] OutFolderStatuses(LogicFolderKind folder)
        {
            // Some sets overlap: Out_AllSentNotDelivered includes every dispatcher and
            // dispatcher-error status, so one addressee can appear on several sheets.
            switch (folder)
            {
                case LogicFolderKind.Out_AllSentNotDelivered:
                    return new[] { MessageStatus._100_Created, MessageStatus._110_SentToDispatcher, MessageStatus._205_DeliveredToDispatcher, MessageStatus._215_SentToAddressee,
                        MessageStatus._200_DeliveredToDispatcherError, MessageStatus._210_Obsolete_SentToAddresseeError, MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected,
                        MessageStatus._220_SentToAddresseeError, MessageStatus._221_SentToAddresseeErrorDisconnected, MessageStatus._300_DeliveredToArm };
                case LogicFolderKind.Out_AllSentDeliveredDispatcher:
                    return new[] { MessageStatus._205_DeliveredToDispatcher, MessageStatus._215_SentToAddressee };
                case LogicFolderKind.Out_AllSentDeliveredDispatcherError:
                    return new[] { MessageStatus._200_DeliveredToDispatcherError, MessageStatus._210_Obsolete_SentToAddresseeError, MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected,
                        MessageStatus._220_SentToAddresseeError, MessageStatus._221_SentToAddresseeErrorDisconnected };
                case LogicFolderKind.Out_AllSentDeliveredAddressee:
                    return new[] { MessageStatus._405_DeliveredToAddressee };
                case LogicFolderKind.Out_AllSentDeliveredAddresseeError:
                    return new[] { MessageStatus._400_DeliveredToAddresseeError };
                case LogicFolderKind.Out_AllSentRegistered:
                    return new[] { MessageStatus._420_Registered };
                case LogicFolderKind.Out_AllSentRefused:
                    return new[] { MessageStatus._410_RefusedError, MessageStatus._415_Refused };
                default:
                    // Out_AllSent, and any kind not listed above, gets no status filter.
                    return null;
            }
        }
    }
}
