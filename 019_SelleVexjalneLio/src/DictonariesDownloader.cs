/*
 * Downloads two reference lists from the server at OpsInDb.Main.ApkUrl and saves each as a cache
 * file: subscriber organizations, and administrative procedures. Each download first deletes the
 * old cache and sends a bearer token from TokenStorage. It then either streams one GET response to
 * disk, or posts page requests until the server's paging reports no next page. Paged organizations
 * are held in memory and passed through FillSubscriberAbonentStatus and then FillSubscriberIsReal2
 * before being written as JSON. IsIsRealFilled and ErrorMessage are static state shared by all
 * callers: the IsReal pass catches its own errors and reports them only there.
 */
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GarbeVio;

namespace SelleVex.jalneLio
{
    public static class DictonariesDownloader
    {
        /// <summary>
        /// Starts true and is set back to true at the start of every IsReal pass, so false means
        /// only that the most recent FillSubscriberIsReal2 run caught an exception.
        /// </summary>
        public static bool IsIsRealFilled { get; private set; } = true;
        /// <summary>
        /// Holds the root message of the last IsReal failure; nothing shown here clears it after a
        /// later successful run.
        /// </summary>
        public static string ErrorMessage = "";
        /// <summary>
        /// Copies the whole actual-subscriber response body into the cache file byte for byte, with
        /// no parsing or post-processing.
        /// </summary>
        public static async Task Download_OrganizationsAsync(string cacheFilePath)
        {
            // Deleting before the request means that if the request fails before the copy starts,
            // no cache file remains at this path.
            if (File.Exists(cacheFilePath))
                File.Delete(cacheFilePath);

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(OpsInDb.Main.ApkUrl);                     
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenStorage.SecurityToken);
                    TokenStorage.CheckToken(client);
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "api/smdo_nsi_subscriber/1.0.0/smdo_nsi/subscriber/v1/x-actual");
                    // ResponseHeadersRead returns as soon as headers arrive, so the body is
                    // streamed to disk instead of being buffered whole in memory first.
                    using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // A non-success status throws here, before the target file is opened.
                        response.EnsureSuccessStatusCode();
                        using (Stream sourceStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (FileStream targetStream= File.Open(cacheFilePath, FileMode.Create))
                            {
                                await sourceStream.CopyToAsync(targetStream);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loggers.LoggerBase<TraceLogger>.Instance.Write(ex, nameof(Download_OrganizationsAsync));
                    // The bare rethrow keeps the original stack trace after logging.
                    throw;
                }
            }
        }
        /// <summary>
        /// Requests the subscriber search 100 records per page, starting at page 1, and collects
        /// every page in memory before processing and writing. Cancellation is checked only at the
        /// top of each loop pass. After a cancel the loop ends, and processing and writing are
        /// skipped, so the method returns normally with the old cache already deleted and no new
        /// one written.
        /// </summary>
        public static async Task Download_OrganizationsPaging(string cacheFilePath, CancellationTokenSource token)
        {
            LoggerBase<DictionaryLogger>.Instance.Write("Начало скачивания справочника организаций НЦЭУ", nameof(Download_OrganizationsPaging));
            if (File.Exists(cacheFilePath))
                File.Delete(cacheFilePath);
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    List<Subscriber> subscriberList = new List<Subscriber>();

                    client.BaseAddress = new Uri(OpsInDb.Main.ApkUrl);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenStorage.SecurityToken);
                    TokenStorage.CheckToken(client);
                    int pageCounter = 1;
                    bool repeat = true;
                    // Counts consecutive failures of the current page; reset to zero after each
                    // successful page.
                    int attempt = 0;

                    while (repeat)
                    {
                        string content = "";
                        try
                        {
                            // Setting repeat to false and continuing makes the while condition
                            // fail, which ends the loop.
                            if (token.IsCancellationRequested)
                            {
                                repeat = false;
                                LoggerBase<DictionaryLogger>.Instance.Write("Операция прервана пользователем", nameof(Download_OrganizationsPaging));
                                continue;
                            }
                            // The header is reassigned after CheckToken, so each page carries
                            // whatever SecurityToken holds after that call.
                            TokenStorage.CheckToken(client);
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenStorage.SecurityToken);
                            LoggerBase<DictionaryLogger>.Instance.Write($"Запрос на получение: page {pageCounter}, limit 100", nameof(Download_OrganizationsPaging));
                            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/smdo_nsi_subscriber/1.0.0/smdo_nsi/subscriber/v1/search");
                            // The body is built by concatenation; for page 3 it is {"paging":
                            // {"page":3 ,"limit": 100}}.
                            request.Content = new StringContent("{\"paging\": {\"page\":" + pageCounter + " ,\"limit\": 100}}");
                            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            // The status code is not checked. A bad response surfaces only as an
                            // exception from reading, deserializing, or using result.Data and
                            // result.Paging, all of which go to the retry handler below.
                            HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                            content = await response.Content.ReadAsStringAsync();
                            PagingAnswerOrg result = JsonConvert.DeserializeObject<PagingAnswerOrg>(content);
                            subscriberList.AddRange(result.Data);
                            // HasNext from the server decides whether another page is requested.
                            repeat = result.Paging.HasNext;
                            LoggerBase<DictionaryLogger>.Instance.Write($"Ответ на запрос: hasNext {repeat}", nameof(Download_OrganizationsPaging));
                            pageCounter++;
                            // Because attempt is reset here, the retry limit applies to each page
                            // separately rather than to the whole download.
                            attempt = 0;
                        }
                        catch (Exception ex)
                        {
                            // pageCounter is not advanced on failure, so the same page is retried.
                            // Attempts 0, 1 and 2 each allow a retry, and the fourth consecutive
                            // failure falls through to the throw, giving four tries in all.
                            if (attempt < 3)
                            {
                                attempt++;
                                LoggerBase<DictionaryLogger>.Instance.Write($"Получена ошибка: " + ex.GetAllMessagesInString(), nameof(Download_OrganizationsPaging));
                                LoggerBase<DictionaryLogger>.Instance.Write($"Повторная попытка запроса на получение: page {pageCounter}, limit 100", nameof(Download_OrganizationsPaging));
                                continue;
                            }
                            // content is non-empty only if this attempt got as far as reading the
                            // response body.
                            if (!string.IsNullOrEmpty(content))
                                LoggerBase<DictionaryLogger>.Instance.Write($"Ошибка: " + content, nameof(Download_OrganizationsPaging));
                            throw ex;
                        }
                    }
                    // Also skips writing if cancellation arrives after the last page but before
                    // this check.
                    if (!token.IsCancellationRequested)
                    {
                        LoggerBase<DictionaryLogger>.Instance.Write("Обработка организаций 1...", nameof(Download_OrganizationsPaging));
                        FillSubscriberAbonentStatus(subscriberList);
                        LoggerBase<DictionaryLogger>.Instance.Write("OK", nameof(Download_OrganizationsPaging));                        
                        LoggerBase<DictionaryLogger>.Instance.Write("Обработка организаций 2...", nameof(Download_OrganizationsPaging));
                        // FillSubscriberIsReal2 catches its own exceptions, so the list is still
                        // serialized and written even if marking failed part-way. The outcome is
                        // visible only through IsIsRealFilled and ErrorMessage.
                        FillSubscriberIsReal2(subscriberList);
                        LoggerBase<DictionaryLogger>.Instance.Write("OK", nameof(Download_OrganizationsPaging));
                        LoggerBase<DictionaryLogger>.Instance.Write("Сериализация...", nameof(Download_OrganizationsPaging));
                        string fileContent = JsonConvert.SerializeObject(subscriberList);
                        LoggerBase<DictionaryLogger>.Instance.Write("OK", nameof(Download_OrganizationsPaging));
                        LoggerBase<DictionaryLogger>.Instance.Write("Сброс в файл...", nameof(Download_OrganizationsPaging));
                        // Creates or truncates the file, then WriteAllText replaces its content
                        // with the serialized list.
                        File.Create(cacheFilePath).Close();
                        File.WriteAllText(cacheFilePath, fileContent);
                        LoggerBase<DictionaryLogger>.Instance.Write("OK", nameof(Download_OrganizationsPaging));
                        fileContent = string.Empty;
                        subscriberList = null;
                        LoggerBase<DictionaryLogger>.Instance.Write("Завершение скачивания справочника организаций НЦЭУ: успешно", nameof(Download_OrganizationsPaging));
                    }
                }
                catch (Exception ex)
                {
                    LoggerBase<DictionaryLogger>.Instance.Write("Завершение скачивания справочника организаций НЦЭУ: не успешно", nameof(Download_OrganizationsPaging));
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Downloads administrative procedures 10 per page with the same page loop as
        /// organizations, but with no retry and no cancellation. Any send, fault or parse error is
        /// logged and rethrown, leaving the old cache deleted and no new one written.
        /// </summary>
        public static async Task Download_UsvcPaging(string cacheFilePath)
        {
            if (File.Exists(cacheFilePath))
                File.Delete(cacheFilePath);
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    List<AdministrativeProcedure> subscriberList = new List<AdministrativeProcedure>();

                    LoggerBase<DictionaryLogger>.Instance.Write("----------- Начало скачивания справочника АП", nameof(Download_UsvcPaging));
                    // The access token is never logged: only whether one exists (shown as ***) and
                    // its expiry value.
                    LoggerBase<DictionaryLogger>.Instance.Write($"AccessToken: {(string.IsNullOrEmpty(TokenStorage.ActualToken?.AccessToken) ? "" : "***")}; ActualToken.ExpiresIn: {TokenStorage.ActualToken?.ExpiresIn}", nameof(Download_UsvcPaging));
                    LoggerBase<DictionaryLogger>.Instance.Write("request uri: POST " + OpsInDb.Main.ApkUrl + "/nsi_nces_ap_smdo/1.0.0/nsi_nces/ap_smdo/v1/search", nameof(Download_UsvcPaging));
                    client.BaseAddress = new Uri(OpsInDb.Main.ApkUrl);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenStorage.SecurityToken);
                    TokenStorage.CheckToken(client);
                    int pageCounter = 1;
                    bool repeat = true;
                    while (repeat)
                    {
                        LoggerBase<DictionaryLogger>.Instance.Write("request сontent: {\"paging\":{\"page\":" + pageCounter + ",\"limit\":10}}", nameof(Download_UsvcPaging));
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/nsi_nces_ap_smdo/1.0.0/nsi_nces/ap_smdo/v1/search");
                        request.Content = new StringContent("{\"paging\":{\"page\":" + pageCounter + ",\"limit\":10}}");
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        HttpResponseMessage response = null;
                        string content = "";
                        try
                        {
                            // No status check is made here; errors are detected by the am:fault
                            // text check and by deserialization below.
                            response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                            content = await response.Content.ReadAsStringAsync();
                            LoggerBase<DictionaryLogger>.Instance.Write("response.Content.ReadAsString " + content, nameof(Download_UsvcPaging));
                        }
                        catch (Exception ex)
                        {
                            LoggerBase<DictionaryLogger>.Instance.Write("send error!", nameof(Download_UsvcPaging));
                            LoggerBase<DictionaryLogger>.Instance.Write(ex, nameof(Download_UsvcPaging));
                            LoggerBase<DictionaryLogger>.Instance.Write($"response.Content {response?.Content}", nameof(Download_UsvcPaging));
                            LoggerBase<DictionaryLogger>.Instance.Write("response.Content.ReadAsString " + content, nameof(Download_UsvcPaging));
                            throw ex;
                        }
                        // Any body containing the text am:fault is treated as a server fault and
                        // thrown with the whole body as its message.
                        if (content.Contains("am:fault"))
                            throw new Exception(content);
                        PagingAnswerAp result;
                        try
                        {
                            result = JsonConvert.DeserializeObject<PagingAnswerAp>(content);
                        }
                        catch (Exception ex)
                        {
                            LoggerBase<DictionaryLogger>.Instance.Write("parsing error!", nameof(Download_UsvcPaging));
                            LoggerBase<DictionaryLogger>.Instance.Write(ex, nameof(Download_UsvcPaging));
                            LoggerBase<DictionaryLogger>.Instance.Write("content: " + content, nameof(Download_UsvcPaging));
                            throw ex;
                        }
                        // Pages are appended in request order, so the file keeps the server's page
                        // order.
                        subscriberList.AddRange(result.Data);
                        repeat = result.Paging.HasNext;
                        pageCounter++;
                        response = null;
                    }
                    // Written only after every page has succeeded, since any failure above leaves
                    // this block by an exception.
                    string fileContent = JsonConvert.SerializeObject(subscriberList);
                    File.Create(cacheFilePath).Close();
                    File.WriteAllText(cacheFilePath, fileContent);
                    LoggerBase<DictionaryLogger>.Instance.Write("----------- Скачивание справочника АП завершено", nameof(Download_UsvcPaging));
                }
                catch (Exception ex)
                {
                    LoggerBase<DictionaryLogger>.Instance.Write(ex.GetRootMessage(), nameof(Download_UsvcPaging));
                    LoggerBase<DictionaryLogger>.Instance.Write("----------- Скачивание справочника АП завершено с ошибкой", nameof(Download_UsvcPaging));
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Marks at most one active record per code as IsReal; all other records end up false.
        /// Records that already have a value are kept. Records with no status, a status other than
        /// A, or no code become false. An active record that is the only active one with its code
        /// becomes true. Otherwise the group is decided once, at its first active record, and the
        /// rest are skipped because that decision already set them.
        /// </summary>
        private static void FillSubscriberIsReal2(List<Subscriber> subscribers)
        {
            try
            {
                IsIsRealFilled = true;
                // Grouping uses the exact code, so the case-insensitive comparison below only ever
                // sees records whose codes already match exactly. Records with a null code form a
                // group of their own.
                var groupedBySmdoCode = subscribers.GroupBy(x => x.smdoCode);
                foreach (var a in groupedBySmdoCode)
                {
                    foreach (var organization in a)
                    {
                        // Covers values the records already held on entry, and also values set
                        // earlier in this same loop by the group decision below.
                        if (organization.IsReal != null)
                        {
                            //предвычислено - пропускаем
                        }
                        else
                        if (organization.status == null)
                        {
                            organization.IsReal = false;
                        }
                        else
                        if (organization.IsReal == null && organization.status.ToUpper() != "A")
                        {
                            organization.IsReal = false;
                        }
                        else
                        if (organization.smdoCode == null)
                        {
                            organization.IsReal = false;
                        }
                        else
                        {
                            var organizationGroup = a.Where(x => x.smdoCode != null && x.status != null && x.smdoCode.ToLower() == organization.smdoCode.ToLower() && x.status.ToUpper() == "A");
                            // This record is itself active and in the group, so the count is at
                            // least 1, and a count of 1 means it is the only active record and
                            // becomes true.
                            if (organizationGroup.Count() <= 1)
                            {
                                if (organization.status.ToUpper() == "A")
                                    organization.IsReal = true;
                                else
                                    organization.IsReal = false;
                            }
                            else
                            {
                                List<Subscriber> subscriberList = new List<Subscriber>();
                                foreach (var item in organizationGroup)
                                {
                                    // Every candidate is reset to false first, so candidates whose
                                    // dates cannot be parsed stay false. If none have readable
                                    // dates, no record in the group becomes true.
                                    item.IsReal = false;
                                    DateTime startDate;
                                    bool isStartDateReadable = DateTime.TryParse(item.startDate, out startDate);
                                    DateTime endDate;
                                    bool isEndDateReadable = DateTime.TryParse(item.endDate, out endDate);
                                    DateTime updatedOn;
                                    bool isUpdatedOnReadable = DateTime.TryParse(item.updatedOn, out updatedOn);
                                    // All three dates must parse (TryParse uses the current
                                    // culture), otherwise the record cannot take part in the
                                    // choice below.
                                    if (!isStartDateReadable || !isEndDateReadable || !isUpdatedOnReadable)
                                        continue;
                                    subscriberList.Add(item);
                                }
                                foreach (var subscriber in subscriberList)
                                {
                                    // The filter does not depend on the loop variable, so every
                                    // pass picks the same winner and the result equals a single
                                    // pass. Worked example: A has expired, while B and C both have
                                    // start before now and end after now, and C's updatedOn is
                                    // later. filtered holds B and C, C becomes true, and A and B
                                    // stay false.
                                    var filtered = subscriberList.Where(x => DateTime.Parse(x.startDate) < DateTime.Now && DateTime.Parse(x.endDate) > DateTime.Now).ToList();
                                    if (filtered.Count == 1)
                                        filtered.FirstOrDefault().IsReal = true;
                                    else
                                    if (filtered.Count() == 0)
                                    {
                                        // With no record in its window, the record with the latest
                                        // updatedOn wins even though it is outside its dates.
                                        var o = subscriberList.OrderBy(x => DateTime.Parse(x.updatedOn)).LastOrDefault();
                                        o.IsReal = true;
                                    }
                                    else if (filtered.Count() > 1)
                                    {
                                        var o = filtered.OrderBy(x => DateTime.Parse(x.updatedOn)).LastOrDefault();
                                        o.IsReal = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Marking already done is kept, and records not yet reached may still be null when
                // the list is serialized.
                IsIsRealFilled = false;
                ErrorMessage = ex.GetRootMessage();
                LoggerBase<DictionaryLogger>.Instance.Write(ex.GetRootMessage(), nameof(FillSubscriberIsReal2));
            }
        }
        /// <summary>
        /// Derives AbonentStatus from the status letter, compared case-insensitively, and
        /// subscriberStatus. A with Active gives ACTIVE; A with Inactive gives INACTIVE; C gives
        /// DISABLED; D gives NOT_ACTIVATED; R gives ON_CORDINATE; anything else, including null,
        /// gives NOT_DETERMINED. A second pass then turns C records into CLOSED when another record
        /// with the same code, ignoring case, is active. For example, ab1 with C and AB1 with A
        /// leave ab1 as CLOSED rather than DISABLED.
        /// </summary>
        private static void FillSubscriberAbonentStatus(List<Subscriber> subscribers)
        {
            // Null codes are excluded and codes are compared lower-cased, unlike the exact
            // grouping in FillSubscriberIsReal2. Only groups of two or more records are kept.
            var groupedBySmdoCode =
                subscribers
                    .Where(y => y.smdoCode != null)
                    .GroupBy(x => x.smdoCode.ToLower())
                    .ToList()
                    .Where(g => g.Count() > 1);
            foreach (var item in subscribers)
            {
                if (item.status != null)
                {
                    // A status of A with any other subscriberStatus fails every later test and
                    // ends as NOT_DETERMINED.
                    if (item.status.ToUpper() == "A" && item.subscriberStatus == SubscriberStatusKind.Active)
                        item.AbonentStatus = AbonentStatus.ACTIVE;
                    else
                    if (item.status.ToUpper() == "A" && item.subscriberStatus == SubscriberStatusKind.Inactive)
                        item.AbonentStatus = AbonentStatus.INACTIVE;
                    else
                    if (item.status.ToUpper() == "C")
                        item.AbonentStatus = AbonentStatus.DISABLED;
                    else
                    if (item.status.ToUpper() == "D")
                        item.AbonentStatus = AbonentStatus.NOT_ACTIVATED;
                    else
                    if (item.status.ToUpper() == "R")
                        item.AbonentStatus = AbonentStatus.ON_CORDINATE;
                    else
                        item.AbonentStatus = AbonentStatus.NOT_DETERMINED;
                }
                else
                    item.AbonentStatus = AbonentStatus.NOT_DETERMINED;
            }
            foreach (var o in groupedBySmdoCode)
            {
                // Only statuses are read here, and the first loop does not change them, so the
                // groups built earlier still reflect the current data.
                if (o.Any(x => x.status?.ToUpper() == "C") && o.Any(y => y.status?.ToUpper() == "A"))
                {
                    foreach (var item in o)
                    {
                        if (item.status?.ToUpper() == "C")
                            item.AbonentStatus = AbonentStatus.CLOSED;

                    }
                }
            }
        }
    }
}
