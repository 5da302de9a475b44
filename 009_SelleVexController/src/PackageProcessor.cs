/*
 * Fetches incoming packages from the router page by page. It records each one in БД ИПО and hands
 * it to either the document or the receipt processor. GetAndProcessAsync first drains the user's
 * reprocessing queue, then walks the pages of new packages. It remembers the Id|ConfirmId pairs
 * already handled, so a page is advanced only when it yields nothing new. Within this class,
 * reprocessingPackages is read and changed only under _sync. ConfirmAsync confirms one package and
 * stores its request and answer, and RaiseErrorFounded passes parse errors to ErrorFounded
 * subscribers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.jalneLio;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Получение входящих пакетов из маршрутизатора постранично и их разбор: документы - DocFromAddresseProcessor,
    /// квитанции и сообщения маршрутизатора - ReceiptFromAddresseProcessor; повторная обработка пакетов по выбору пользователя
    /// </summary>
    public static class PackageProcessor
    {
        /// <summary>
        /// The number of packages requested per page from the router.
        /// </summary>
        private const int PAGE_SIZE = 10;

        /// <summary>
        /// Guards reprocessingPackages between AddForReprocessing and the pass that drains it.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Ошибка разбора пакета (текст для пользователя)
        /// </summary>
        public static event EventHandler<string> ErrorFounded;

        /// <summary>
        /// Пакеты (json), отправленные пользователем на повторное получение: разбираются при следующем получении пакетов
        /// </summary>
        public static readonly List<string> reprocessingPackages = new List<string>();

        /// <summary>
        /// Duplicates are detected by exact string comparison, so the same json text is queued
        /// once.
        /// </summary>
        public static void AddForReprocessing(string packageJson)
        {
            lock (_sync)
            {
                if (!reprocessingPackages.Contains(packageJson))
                    reprocessingPackages.Add(packageJson);
            }
        }

        /// <summary>
        /// Raised with a null sender; if there are no subscribers, the message is dropped.
        /// </summary>
        internal static void RaiseErrorFounded(string message)
        {
            ErrorFounded?.Invoke(null, message);
        }

        /// <summary>
        /// Получение и разбор новых (неподтверждённых) входящих пакетов
        /// </summary>
        public static async Task GetAndProcessAsync(CancellationToken ct)
        {
            // Queued packages are handled before any new page is requested.
            await ProcessReprocessingPackagesAsync();

            // подтверждённые пакеты уходят из выборки новых, поэтому страница сдвигается, только когда на ней не осталось неразобранных
            var processed = new HashSet<string>();
            var page = 1;
            while (true)
            {
                // Cancellation is checked once per page, before each request, so the packages of a
                // page already fetched are all processed.
                ct.ThrowIfCancellationRequested();

                var result = await PackageReceiver.GetPackagesAsync(new GetPackagesParameters(page, PAGE_SIZE, true, null), ct);
                // A transport failure is rethrown and ends the pass; packages from earlier pages
                // have already been processed.
                if (result.Exception != null)
                    throw result.Exception;
                // An empty answer ends the pass after logging the numeric response code.
                if (string.IsNullOrEmpty(result.ResponseJson))
                {
                    ReceiverLogger.Instance.Write($"Получение пакетов: маршрутизатор не выдал список ({(int)result.ResponseCode})", nameof(GetAndProcessAsync));
                    return;
                }

                // The answer is parsed twice: once typed, for the package list, and once as a
                // JObject, to keep each package's raw text. A missing list counts as empty.
                var container = JsonConvert.DeserializeObject<IncomePackagesContainer>(result.ResponseJson);
                var packages = container.Packages ?? new List<IncomePackage>();
                var contents = JObject.Parse(result.ResponseJson)["content"] as JArray;

                // The page answer is recorded with one element per package before any of them is
                // processed.
                UserRequestRepository.Add_GetPackageResponse(result.ResponseJson, CreateElements(packages), null, container.HasNext, true, page, result.ResponseCode);

                var fresh = 0;
                for (int i = 0; i < packages.Count; i++)
                {
                    // Progress is reported before each package with its index, and once more after
                    // the loop with count equal to total.
                    SharedVariables.UpdateDownloadProgressChanged(packages.Count, i); // прогресс в строке состояния главного окна
                    var package = packages[i];
                    // A package that shows up again when the same page is requested again is
                    // skipped, not processed twice.
                    if (!processed.Add(package.Id + "|" + package.ConfirmId))
                        continue;
                    fresh++;
                    package.SourceJson = contents[i].ToString(Formatting.None);
                    await ProcessPackageAsync(package, result);
                    // This counter grows only for packages processed in this pass, not for skipped
                    // repeats.
                    SharedVariables.ReceiverPackagesCount++;
                }
                SharedVariables.UpdateDownloadProgressChanged(packages.Count, packages.Count);

                // Example: page 1 returns 10 new packages, so fresh is 10 and page 1 is requested
                // again. If it now returns only known keys, fresh is 0 and page becomes 2. The
                // loop ends only on HasNext false, an empty answer, an exception or cancellation.
                if (!container.HasNext)
                    break;
                if (fresh == 0)
                    page++;
            }
        }

        /// <summary>
        /// Повторная обработка сбойной квитанции (пакет уже подтверждён)
        /// </summary>
        /// <returns>Квитанция обработана без ошибок</returns>
        public static async Task<bool> RepeatErrorReceiptAsync(string packageId, string json)
        {
            // The package is rebuilt from the stored json, and the processor gets Guid.Empty as
            // the request id.
            var package = JsonConvert.DeserializeObject<IncomePackage>(json);
            package.SourceJson = json;

            var isProcessed = await ReceiptFromAddresseProcessor.Instance.ProcessAsync(package, json, Guid.Empty, true);
            // The failed mark is cleared by packageId only when the processor reports success;
            // otherwise it stays set.
            if (isProcessed)
                In_Receipt_Repository.UnFail(packageId);
            return isProcessed;
        }

        /// <summary>
        /// Подтверждение получения пакета маршрутизатору; запрос - в БД ИПО
        /// </summary>
        internal static async Task<bool> ConfirmAsync(IncomePackage package, int? docId, string msgId)
        {
            // The request and answer are stored whatever the outcome. A failed confirmation is
            // only logged and returned as false, not thrown.
            var result = await HttpContext.ConfirmPackageReceivingAsync(package.Id, package.ConfirmId);
            UserRequestRepository.Insert_In_ConfirmPackage(package.Id, result.RequestUrl, result.RequestJson, result.RequestUrl, result.ResponseJson,
                result.ResponseCode, package.ConfirmId, package.ParentId, docId, package.From?.IdAbonent, msgId);
            if (!result.Completed)
                ReceiverLogger.Instance.Write($"Пакет {package.Id} не подтверждён: {result.Exception?.Message}", nameof(ConfirmAsync));
            return result.Completed;
        }

        private static async Task ProcessPackageAsync(IncomePackage package, ClientResult listResult)
        {
            // The package is written to БД ИПО first, and the id returned is passed to whichever
            // processor handles it.
            var usrReqServId = UserRequestRepository.Insert_In_Package(package.Id, listResult.RequestUrl, listResult.RequestJson, listResult.RequestUrl,
                package.SourceJson, listResult.ResponseCode, package.ConfirmId, package.ParentId, package.From?.IdAbonent);

            if (IsReceipt(package))
                await ReceiptFromAddresseProcessor.Instance.ProcessAsync(package, package.SourceJson, usrReqServId);
            else
                await DocFromAddresseProcessor.Instance.ProcessAsync(package, package.SourceJson, usrReqServId);
        }

        /// <summary>
        /// Квитанция или сообщение маршрутизатора (без конверта)
        /// </summary>
        private static bool IsReceipt(IncomePackage package)
        {
            // A package counts as a receipt if it is flagged IsAck, has no envelope, or its
            // envelope body holds an Acknowledgement; only an envelope without an acknowledgement
            // counts as a document.
            return package.IsAck || package.Body?.Envelop == null || package.Body.Envelop.Body?.Acknowledgement != null;
        }

        private static async Task ProcessReprocessingPackagesAsync()
        {
            string[] jsons;
            lock (_sync)
            {
                // A copy is taken under the lock so the loop can await the processors without
                // holding it; items added meanwhile wait for the next pass.
                jsons = reprocessingPackages.ToArray();
            }

            foreach (var json in jsons)
            {
                var package = JsonConvert.DeserializeObject<IncomePackage>(json);
                package.SourceJson = json;
                ReceiverLogger.Instance.Write($"Повторное получение пакета {package.Id}", nameof(ProcessReprocessingPackagesAsync));
                // Receipts go through RepeatErrorReceiptAsync, which clears the failed mark on
                // success; documents go to ProcessFailedAsync.
                if (IsReceipt(package))
                    await RepeatErrorReceiptAsync(package.Id, json);
                else
                    await DocFromAddresseProcessor.Instance.ProcessFailedAsync(package, json, Guid.Empty, false, false, 0);

                // The json leaves the queue after processing, whatever the result. If an exception
                // escapes instead, it and every later item stay queued, and GetAndProcessAsync
                // stops before requesting pages.
                lock (_sync)
                {
                    reprocessingPackages.Remove(json);
                }
            }
        }

        private static List<UserRequestElement> CreateElements(List<IncomePackage> packages)
        {
            // NumberInReply is the package's index on the page. SENDER_NAME falls back to
            // From.Name when the envelope header has no sender name.
            return packages.Select((package, i) => new UserRequestElement
            {
                NumberInReply = i,
                ElementType = IsReceipt(package) ? PackageTypeKind.КвитанцияАдресата : PackageTypeKind.Документ,
                PackageId = package.Id,
                ConfirmId = package.ConfirmId,
                SENDER_ID = package.Body?.Envelop?.Header?.Sender?.Id,
                SENDER_NAME = package.Body?.Envelop?.Header?.Sender?.Name ?? package.From?.Name,
                SENDER_ID_ABONENT = package.From?.IdAbonent,
                ParentId = package.ParentId,
                DateSent = package.DateSentTs,
            }).ToList();
        }
    }
}
