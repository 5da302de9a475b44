/*
 * Wraps the HTTP traffic with the remote service whose base address comes from OpsInDb.Main.ApkUrl
 * or from StoredSettings. Synchronous helpers have RequestBuilder build a HttpRequestMessage, put
 * the current TokenStorage.SecurityToken into the parameters, block on the send, and turn the
 * status code into a bool, a raw string or out parameters. Async helpers download an attachment
 * into a file with progress, upload a file as multipart form data, confirm receipt of a package
 * and forward receipts, and report through ClientResult. Most methods call TokenStorage.CheckToken
 * before sending. On 401 they call TokenStorage.Expire and retry once with a first-time flag of
 * false, so a second 401 ends the recursion. Shared static state is the lazily created HttpClient,
 * the download cancellation source, the last upload FileStream and the progress event.
 */
namespace SelleVex.jalneLio
{
    using GarbeVio;
    using SelleVex.Loggers;
    using SelleVex.MelviliaDatabase;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;

    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    using System.Windows;
    using SelleVex.Extensions;
    using System.Threading;

    /// <summary>
    /// Пакет расширения
    /// </summary>
    public static class HttpContext
    {
        /// <summary>
        /// Размер буффера. Задаётся в константе, но позднее может быть получен из настроек
        /// </summary>
        private const int bufferSize = 1024 * 512;

        /// <summary>
        /// Shared client used by GetRequest, DeleteRequest, SendRequest and SendRequestSafe. It is
        /// created only by getInstance, and the temporary clients made elsewhere do not touch it.
        /// </summary>
        private static HttpClient instance = null;

        /// <summary>
        /// Инициализация объекта при первом обращении и его получение
        /// </summary>
        /// <returns></returns>
        private static HttpClient getInstance()
        {
            // The client is built once, and its BaseAddress is read from OpsInDb.Main.ApkUrl only
            // at that moment. Later changes to that setting do not reach this instance, because
            // nothing else in the class assigns BaseAddress on it.
            if (instance == null)
            {
                instance = new HttpClient();
                instance.BaseAddress = new Uri(OpsInDb.Main.ApkUrl);
            }

            return instance;
        }

        /// <summary>
        /// Токен отмены операции
        /// </summary>
        public static CancellationTokenSource DownloadAttachmentTokenSource;

        /// <summary>
        /// AttachFileAsync points this at the file it is uploading. The stream is disposed when
        /// that method's using block ends, but the field keeps the reference.
        /// </summary>
        public static FileStream FileStream;

        /// <summary>
        /// Событие, которое генерируется из объекта HttpClientEx при прогрессе получения 
        /// </summary>
        public static event EventHandler<DownloadFileProgressArgs> OnDownloadFileProgessChanged;

        /// <summary>
        /// Returns true with the body for 200, 201, 202 and 204, and false with the body for 404.
        /// Every other status, and any exception, also yields false: a GetRequestException passes
        /// its code and body through, and anything else gives "601" with the joined messages. The
        /// caller's dictionary is modified, because the Token entry is added or overwritten in
        /// place.
        /// </summary>
        public static bool GetRequest(RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters, bool firstTime, out string responseCode, out string answer)
        {
            responseCode = string.Empty;
            answer = string.Empty;

            try
            {
                HttpClient client = getInstance();
                // The token is checked before SecurityToken is read below, and checked again on
                // the recursive retry after Expire, so the retry carries a freshly obtained value.
                TokenStorage.CheckToken(client);
                if (parameters == null)
                    parameters = new Dictionary<RequestBuilderParameterType, string>();

                // Any Token already present is overwritten, so the request always carries
                // TokenStorage's value. This also matters on the retry, where the same dictionary
                // still holds the expired token.
                if (!parameters.ContainsKey(RequestBuilderParameterType.Token))
                    parameters.Add(RequestBuilderParameterType.Token, TokenStorage.SecurityToken);
                else
                    parameters[RequestBuilderParameterType.Token] = TokenStorage.SecurityToken;

                // The login and password pair always comes from OpsInDb.Main, whatever client or
                // URL is in use.
                HttpRequestMessage request = RequestBuilder.GetRequestMessage(requestType, parameters, OpsInDb.Main.ApkLoginPassPair);

                // Blocking on .Result makes a failed send surface as an AggregateException, which
                // lands in the general catch and is reported as "601".
                HttpResponseMessage response = client.SendAsync(request).Result;
                // The numeric status is kept as text; for example, NotFound becomes "404".
                responseCode = ((int)response.StatusCode).ToString();

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK: // 200
                    case HttpStatusCode.Created: // 201
                    case HttpStatusCode.Accepted: // 202
                    case System.Net.HttpStatusCode.NoContent: // 204
                        answer = response.Content.ReadAsStringAsync().Result;
                        return true;
                    case HttpStatusCode.Unauthorized: // 401
                        // The retry is allowed only once: a second 401 throws, and the catch below
                        // turns that into false with the code "401" and the server's body.
                        if (!firstTime)
                        {
                            string res = response.Content.ReadAsStringAsync().Result;
                            throw new GetRequestException(responseCode, res);
                        }
                        // The current token is expired so that CheckToken in the recursive call
                        // obtains a new one. The recursive call's out values become this call's
                        // result.
                        TokenStorage.Expire();
                        return GetRequest(requestType, parameters, false, out responseCode, out answer);
                    // A 404 is not an error here: the body is returned and the result is false,
                    // without an exception.
                    case System.Net.HttpStatusCode.NotFound:
                        answer = response.Content.ReadAsStringAsync().Result;
                        return false;

                    default:
                        string r = response.Content.ReadAsStringAsync().Result;
                        throw new GetRequestException(responseCode, r);
                }
            }
            catch (GetRequestException ex)
            {
                // Exceptions thrown from inside the switch are caught here, so GetRequest reports
                // these failures through its out values instead of throwing.
                responseCode = ex.ResponseCode;
                answer = ex.Answer;
                return false;
            }
            catch (Exception ex)
            {
                // Any failure other than a status-code error, such as a transport error or a token
                // check that throws, is reported with this fixed code.
                responseCode = "601"; ;
                answer = ex.GetAllMessagesInString();
                return false;
            }
        }

        /// <summary>
        /// Deletes the package identified by packetId. Only the send itself is inside try. Errors
        /// while checking the token, building the request or reading a response body therefore
        /// reach the caller. Every status except 200, 201, 202 and 204 returns false with the body,
        /// without throwing.
        /// </summary>
        public static bool DeleteRequest(string packetId, bool firstTime, out string responseCode, out string answer)
        {
            responseCode = string.Empty;
            answer = string.Empty;

            HttpResponseMessage response = null;
            Dictionary<RequestBuilderParameterType, string> parameters = new Dictionary<RequestBuilderParameterType, string>();
            HttpClient client = getInstance();
            TokenStorage.CheckToken(client);
            if (!parameters.ContainsKey(RequestBuilderParameterType.Token))
                parameters.Add(RequestBuilderParameterType.Token, TokenStorage.SecurityToken);
            else
                parameters[RequestBuilderParameterType.Token] = TokenStorage.SecurityToken;

            if (!parameters.ContainsKey(RequestBuilderParameterType.PacketId))
                parameters.Add(RequestBuilderParameterType.PacketId, packetId);
            else
                parameters[RequestBuilderParameterType.PacketId] = packetId;

            HttpRequestMessage request = RequestBuilder.GetRequestMessage(RequestType.Удаление_заявки, parameters, OpsInDb.Main.ApkLoginPassPair);
            try
            {
                // Blocking on .Result wraps a send failure in an AggregateException. The handler
                // below reports it as "601" with every nested message.
                response = client.SendAsync(request).Result;
            }
            catch (Exception ex)
            {
                responseCode = "601"; ;
                answer = ex.GetAllMessagesInString() ?? "";
                return false;
            }

            // Past the catch, response is non-null, because any failed send has already returned.
            responseCode = ((int)response.StatusCode).ToString();
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK: // 200
                case HttpStatusCode.Created: // 201
                case HttpStatusCode.Accepted: // 202
                case System.Net.HttpStatusCode.NoContent: // 204
                    answer = response.Content.ReadAsStringAsync().Result;
                    return true;
                case HttpStatusCode.Unauthorized: // 401
                    // A second 401 returns false with the body instead of recursing again.
                    if (!firstTime)
                    {
                        answer = response.Content.ReadAsStringAsync().Result;
                        return false;
                    }
                    TokenStorage.Expire();
                    // The recursive call builds a new parameter dictionary, so the fresh token is
                    // picked up after Expire.
                    return DeleteRequest(packetId, false, out responseCode, out answer);
                default:
                    answer = response.Content.ReadAsStringAsync().Result;
                    return false;
            }
        }

        /// <summary>
        /// Uses the shared client, so the request goes to the address fixed when that client was
        /// first created. ss.ApkUrl only feeds the descriptive url text, and ss.ApkLoginPassPair
        /// supplies the credentials.
        /// </summary>
        public static string SendRequest(RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters, StoredSettings ss, out string statusCode, out string url)
        {
            HttpClient client = getInstance();
            return SendRequestInternal(client, requestType, parameters, ss.ApkLoginPassPair, ss.ApkUrl, out statusCode, out url, true);

        }
        /// <summary>
        /// Same as SendRequest, but exceptions thrown during the send or while reading the response
        /// become a null return instead of propagating.
        /// </summary>
        public static string SendRequestSafe(RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters, StoredSettings ss, out string statusCode, out string url)
        {
            HttpClient client = getInstance();
            return SendRequestInternalSafe(client, requestType, parameters, ss.ApkLoginPassPair, ss, out statusCode, out url, true);

        }

        /// <summary>
        /// Checks that the service answers a token check, using a client created only for this
        /// call. It returns no value, so the only outcome a caller sees is whether an exception
        /// escapes. An empty or null URL fails before any network call.
        /// </summary>
        public static async Task IsApkOnlineHCAsync(string apkUrl, string authPair)
        {
            if (string.IsNullOrEmpty(apkUrl))
                throw new Exception("Не задан URL мОАИС");
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(apkUrl);
                await TokenStorage.CheckTokenAsync(client, authPair);
            }
        }

        /// <summary>
        /// Sends through a temporary client based at apkUrl, using authPair for credentials, and
        /// disposes that client afterwards. The url text from the internal call is discarded, and
        /// it would have been built from ss.ApkUrl, not apkUrl.
        /// </summary>
        public static string SendRequest(string apkUrl, string authPair, RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters, StoredSettings ss, out string statusCode)
        {
            statusCode = string.Empty;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(apkUrl);
                string url;
                return SendRequestInternal(client, requestType, parameters, authPair, ss.ApkUrl, out statusCode, out url, true);
            }
        }
        /// <summary>
        /// Returns the response body for every status. Only 401 changes control flow, and callers
        /// must use statusCode to tell success from failure. Nothing here catches exceptions, so
        /// transport failures reach the caller.
        /// </summary>
        private static string SendRequestInternal(HttpClient client, RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters, string authPair, string apkUrl, out string statusCode, out string url, bool firstTime)
        {
            TokenStorage.CheckToken(client);

            if (parameters == null)
                parameters = new Dictionary<RequestBuilderParameterType, string>();

            if (!parameters.ContainsKey(RequestBuilderParameterType.Token))
                parameters.Add(RequestBuilderParameterType.Token, TokenStorage.SecurityToken);
            else
                parameters[RequestBuilderParameterType.Token] = TokenStorage.SecurityToken;

            HttpRequestMessage request = RequestBuilder.GetRequestMessage(requestType, parameters, authPair);
            // Plain concatenation with no separator. For example, method GET, apkUrl "B" and a
            // relative RequestUri "api/p" give "GET Bapi/p".
            url = request.Method?.ToString() + " " + apkUrl + request.RequestUri.ToString();
            HttpResponseMessage response = client.SendAsync(request).Result;
            statusCode = ((int)response.StatusCode).ToString();
            // Only 200 and 201 are listed explicitly, but the default branch also returns the
            // body, so 202 and other codes differ only in statusCode.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                    return response.Content.ReadAsStringAsync().Result;
                case HttpStatusCode.Unauthorized:
                    // After one token refresh, a repeated 401 returns the body with statusCode
                    // "401" instead of recursing.
                    if (!firstTime)
                        return response.Content.ReadAsStringAsync().Result;
                    TokenStorage.Expire();
                    // The same parameters dictionary is reused, and its Token entry is overwritten
                    // with the new token at the top of the recursive call.
                    return SendRequestInternal(client, requestType, parameters, authPair, apkUrl, out statusCode, out url, false);
                default:
                    return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Token checking and request building sit outside try, so their exceptions still
        /// propagate. Only the send, the status switch and the retry are guarded.
        /// </summary>
        private static string SendRequestInternalSafe(HttpClient client, RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters,
            string authPair, StoredSettings ss, out string statusCode, out string url, bool firstTime)
        {
            TokenStorage.CheckToken(client);

            // This default stays in place if the send throws before the real status is read. The
            // caller then gets null with "500".
            statusCode = "500";
            if (parameters == null)
                parameters = new Dictionary<RequestBuilderParameterType, string>();

            if (!parameters.ContainsKey(RequestBuilderParameterType.Token))
                parameters.Add(RequestBuilderParameterType.Token, TokenStorage.SecurityToken);
            else
                parameters[RequestBuilderParameterType.Token] = TokenStorage.SecurityToken;

            HttpRequestMessage request = RequestBuilder.GetRequestMessage(requestType, parameters, authPair);
            url = request.Method?.ToString() + " " + ss.ApkUrl + request.RequestUri.ToString();
            try
            {
                HttpResponseMessage response = client.SendAsync(request).Result;
                statusCode = ((int)response.StatusCode).ToString();
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                        return response.Content.ReadAsStringAsync().Result;
                    case HttpStatusCode.Unauthorized:
                        if (!firstTime)
                            return response.Content.ReadAsStringAsync().Result;
                        TokenStorage.Expire();
                        // The retry goes through the unguarded SendRequestInternal, but it runs
                        // inside this try, so its exceptions still end in the null return below.
                        return SendRequestInternal(client, requestType, parameters, authPair, ss.ApkUrl, out statusCode, out url, false);
                    default:
                        return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch
            {
                // statusCode here is either the "500" default or the real code, if the failure
                // came after the status line was read.
                return null;
            }
        }

        #region Загрузка файла GET

        /// <summary>
        /// Скачивание архива заявки
        /// </summary>
        public static async Task<ClientResult> DownloadAttachmentAsync(string tempFilePath, string packagetId, string attachmentId, long fileSize, bool isFirstTime = true)
        {
            // The returned result carries the attachment id and request path even when the
            // download does not complete.
            ClientResult result = new ClientResult();
            result.AttachmentId = attachmentId;
            // This is a relative path, so the final address depends on the BaseAddress of the
            // HttpClientEx instance.
            result.RequestUrl = "api/sender/1.0.0/org/SMDO~1.0.0/package/" + packagetId + "/attach/" + attachmentId;
            // Each call replaces the static source. DropAttachmentToFile reads the field while
            // copying, so cancelling it affects whichever download is reading it at the time.
            DownloadAttachmentTokenSource = new CancellationTokenSource();
           
            try
            {
                using (var client = new HttpClientEx())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, result.RequestUrl);
                    ReceiverLogger.Instance.Write("320");
                    TokenStorage.CheckToken(client);
                    ReceiverLogger.Instance.Write("Скачивание вложения для пакета " + packagetId + ", attachmentId: " + attachmentId + "...");
                    var ts1 = DateTime.Now;
                    // ResponseHeadersRead lets the call return once the headers arrive. The body
                    // is then streamed in chunks instead of being buffered whole in memory.
                    var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    ReceiverLogger.Instance.Write("326");
                    result.ResponseCode = response.StatusCode;
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK: // 200:
                            ReceiverLogger.Instance.Write("332");


                            HttpContent content = response.Content;
                            if (content != null)
                            {
                                var s = await content.ReadAsStreamAsync();

                                // The wrapper reads the response stream with a 512 KB buffer (1024
                                // × 512 = 524288 bytes), the same size DropAttachmentToFile uses.
                                var customStreamContent = new StreamContent(s, bufferSize);

                                // --------------------------- задача, которая сохраняет файл

                                Progress<DownloadFileProgressArgs> downloadProgress = new Progress<DownloadFileProgressArgs>();
                                // Progress<T> captures the synchronization context current at its
                                // construction. Reports from the worker thread are therefore
                                // raised on that context, for example the UI thread, and forwarded
                                // to OnDownloadFileProgessChanged.
                                downloadProgress.ProgressChanged += DownloadFile_ProgressChanged;

                                // The blocking copy runs on a thread-pool thread. Cancellation
                                // from ThrowIfCancellationRequested makes this task fault with an
                                // OperationCanceledException. That is not a TaskCanceledException,
                                // so it reaches the general catch below.
                                await Task.Run(() => DropAttachmentToFile(customStreamContent.ReadAsStreamAsync().Result, tempFilePath, downloadProgress, fileSize));

                                // ---------------------------

                                var ts2 = DateTime.Now - ts1;

                                // The handler is detached only on success. If the copy throws,
                                // control leaves before this line.
                                downloadProgress.ProgressChanged -= DownloadFile_ProgressChanged;
                                ReceiverLogger.Instance.Write($"Скачивание вложения для пакета {packagetId}, attachmentId: {attachmentId}, успех, заняло - {ts2.TotalSeconds:N0} сек.");
                                ReceiverLogger.Instance.Write("343");
                                result.Completed = true;
                            }
                            else
                            {
                                throw new Exception("Ответ на скачивание положительный, но содержимого нет.");
                            }

                            break;

                        // The when filter restricts the retry to the first attempt. A second 401
                        // goes to the default branch and ends as an exception.
                        case System.Net.HttpStatusCode.Unauthorized when isFirstTime: // 401
                            ReceiverLogger.Instance.Write("352");
                            TokenStorage.Expire();
                            return await DownloadAttachmentAsync(tempFilePath, packagetId, attachmentId, fileSize, false);

                        case System.Net.HttpStatusCode.InternalServerError: // 500;
                            ReceiverLogger.Instance.Write("358");
                            // The server's body becomes the exception message, and the general
                            // catch rethrows only the root message.
                            string jsonString = await response.Content.ReadAsStringAsync();
                            ReceiverLogger.Instance.Write($"Скачивание вложения для пакета {packagetId}, attachmentId: {attachmentId}, не успешно, {response.StatusCode}");
                            throw new Exception(jsonString);

                        case System.Net.HttpStatusCode.NotFound: // 404

                            ReceiverLogger.Instance.Write("364");
                            jsonString = await response.Content.ReadAsStringAsync();

                            result.ResponseJson = jsonString;
                            ReceiverLogger.Instance.Write($"Скачивание вложения для пакета {packagetId}, attachmentId: {attachmentId}, не успешно, {response.StatusCode}");
                            // A 404 gets its own exception type, which the dedicated catch below
                            // passes up unchanged, so callers can tell a missing attachment apart
                            // from other failures.
                            throw new FileNotFoundException(jsonString);
                        default:
                            ReceiverLogger.Instance.Write("371");

                            ReceiverLogger.Instance.Write($"Не удалось скачать файл: {result.ResponseCode}:{result.ResponseJson}");
                            ReceiverLogger.Instance.Write($"Скачивание вложения для пакета {packagetId}, attachmentId: {attachmentId}, не успешно, {response.StatusCode}, {result.ResponseCode}:{result.ResponseJson}");
                            // Any unlisted status becomes an exception from ExThrower, which the
                            // general catch turns into a plain Exception.
                            throw ExThrower.UnProcessedStatusCode(response.StatusCode, nameof(DownloadAttachmentAsync));
                    }

                }
            }
            catch (TaskCanceledException taskCanceledException)
            {
                ReceiverLogger.Instance.Write("380");
                // TaskCanceledException, which HttpClient raises for example on a timeout, is not
                // rethrown. The user sees a message box and the method returns a result whose
                // Completed flag was not set.
                MessageBox.Show(taskCanceledException.GetRootMessage(), "TaskCanceledException", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (FileNotFoundException fe)
            {
                ReceiverLogger.Instance.Write("385");
                ReceiverLogger.Instance.Write($"Файл не найден: {result.ResponseCode}:{result.ResponseJson}");
                // Rethrown so that the caller sees the FileNotFoundException carrying the server's
                // body.
                throw fe;
            }
            catch (Exception ex)
            {
                ReceiverLogger.Instance.Write("391");
                ReceiverLogger.Instance.Write($"Скачивание вложения для пакета {packagetId}, attachmentId: {attachmentId}: {result.ResponseCode}:{result.ResponseJson}");
                // Only the root message survives. The original exception type and its inner
                // exceptions are not passed on.
                throw new Exception(ex.GetRootMessage());
            }
            // Reached after a successful download, where Completed is true, and after the
            // TaskCanceledException branch.
            return result;
        }

        private static void DownloadFile_ProgressChanged(object sender, DownloadFileProgressArgs e)
        {
            // The Progress<T> notification is re-raised on the static event with a null sender.
            OnDownloadFileProgessChanged?.Invoke(null, e);
        }

        /// <summary>
        /// Copies the stream into targetPath chunk by chunk and reports cumulative progress against
        /// totalBytes, which is the caller's size rather than the content length. For example, with
        /// totalBytes 1200000 and full reads, the reports are 524288, 1048576 and then 1200000
        /// copied bytes.
        /// </summary>
        private static void DropAttachmentToFile(Stream responseStream, string targetPath, IProgress<DownloadFileProgressArgs> progress, long totalBytes)
        {
            ReceiverLogger.Instance.Write("DropAttachmentToFile...");

            byte[] buffer = new byte[bufferSize];
            // FileMode.Create truncates any existing file, and FileShare.None keeps other readers
            // out until the copy ends.
            using (FileStream stream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                int bytes_read;
                long bytesCopied = 0;
                // Read returns 0 only at the end of the stream. Short reads are allowed, so the
                // number of reports depends on how the stream delivers data.
                while ((bytes_read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, bytes_read);
                    bytesCopied += bytes_read;
                    progress.Report(new DownloadFileProgressArgs(totalBytes, bytesCopied));
                    // Cancellation is checked after each chunk has been written. Stopping leaves a
                    // partial file at targetPath and skips the final report.
                    HttpContext.DownloadAttachmentTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
            ReceiverLogger.Instance.Write("DropAttachmentToFile OK");
            // Sent after the file is closed; zero total and zero copied mark the end of the
            // transfer.
            progress.Report(new DownloadFileProgressArgs(0, 0));
        }


        #endregion

        #region Передача файла PUT

        /// <summary>
        /// Передача файла квитанции
        /// </summary>
        /// <param name="packagetId">Id передаваемой заявки</param>
        /// <param name="pathToFile">Полный путь к файлу</param>
        /// <param name="attachName">Имя вложения</param>
        /// <returns></returns>
        public async static Task<ClientResult> AttachFileAsync(string packagetId, string pathToFile, string attachName, bool isFirstTime, StoredSettings ss)
        {
            // Uploads the file as a multipart POST and returns the server-assigned id on 200. A
            // 400, 403 or 404 returns a result whose Completed flag is not set, and other codes
            // throw. Every exception leaves the method wrapped in an AtachFileException carrying
            // the status code seen so far.
            ClientResult result = new ClientResult();


            try
            {
                // При любом первом запросе будет таймаут
                // После подтверждения пользователя нужно, чтоб пошел еще один запрос с увеличенным таймаутом

                using (var client = new HttpClientEx(ss, 360))
                {
                    // The boundary is built from the current time, so it changes between calls.
                    var content = new MultipartFormDataContent("part1" + DateTime.Now.ToString(CultureInfo.InvariantCulture));

                    HttpResponseMessage response;
                    // FileShare.Read lets other readers open the file during the upload. The await
                    // inside the using block keeps the stream open until SendAsync has finished
                    // with it.
                    using (FileStream fileStream = File.Open(pathToFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        FileStream = fileStream;
                        content.Add(new StreamContent(fileStream), attachName, Path.GetFileName(pathToFile));
                        // The token is checked on the upload client before sending.
                        TokenStorage.CheckToken(client);
                        SenderLogger.Instance.Write("Начало передачи файла: " + pathToFile + ")");
                        // Unlike the download and confirm paths, this URL is absolute and built
                        // from ss.ApkUrl.
                        result.RequestUrl = ss.ApkUrl + "/receiver/1.0.0/org/SMDO~1.0.0/package/" + packagetId + "/attach";
                        var request = new HttpRequestMessage(HttpMethod.Post, result.RequestUrl);
                        request.Content = content;
                        response = await client.SendAsync(request);
                    }
                    result.ResponseCode = response.StatusCode;
                    // The body is stored for every status before the switch, so error exceptions
                    // and log lines can include it.
                    result.ResponseJson = await response.Content?.ReadAsStringAsync();

                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK: // 200:
                            // The body must be a JSON object; SelectToken returns null when there
                            // is no "id", and the cast then gives a null AttachmentId.
                            JObject jo = JObject.Parse(result.ResponseJson);
                            result.AttachmentId = (string)jo.SelectToken("id");
                            result.Completed = true;
                            break;

                        case HttpStatusCode.Unauthorized: // 401
                            // The token is expired on every 401, including the second one that
                            // ends in an exception.
                            TokenStorage.Expire();
                            if (isFirstTime)
                                return await AttachFileAsync(packagetId, pathToFile, attachName, false, ss);
                            // This exception is thrown inside the try, so the catch below wraps it
                            // again together with all its messages.
                            throw new AtachFileException((int)response.StatusCode, result.ResponseJson, null);

                        case HttpStatusCode.Forbidden: // 403
                            SenderLogger.Instance.Write($"{result.ResponseCode} / {result.ResponseJson})");
                            // A 403 is only logged. The result goes back with the status and body
                            // set and the Completed flag not set.
                            break;


                        case HttpStatusCode.InternalServerError: // 500
                            throw new AtachFileException(response.StatusCode, result.ResponseJson, null);

                        case HttpStatusCode.BadRequest:   // 400
                        case HttpStatusCode.NotFound:   // 404
                            break;

                        default:
                            throw new AtachFileException(response.StatusCode, result.ResponseJson, null);
                    }
                }
            }
            catch (Exception exception)
            {
                SenderLogger.Instance.Write($"{exception.GetRootMessage()} (код: {result.ResponseCode} / {result.ResponseJson})");
                string allMessages = exception.GetAllMessagesInString();

                // A fixed Russian phrase is searched for in the lowercased messages of the
                // exception chain. On a match, a timeout message replaces the raw text.
                if (allMessages.ToLower().Contains("отменена задача"))
                    throw new AtachFileException(result.ResponseCode, "Произошел таймаут при отправке файла", exception);

                throw new AtachFileException(result.ResponseCode, allMessages, exception);
            }
            return result;
        }
        /// <summary>
        /// Completion handler for a WebClient upload that logs the server response to debug output.
        /// Reading e.Result throws when the upload failed, and that error is shown in a message
        /// box.
        /// </summary>
        private static void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                var client = sender as WebClient;
                WebHeaderCollection headers = client?.ResponseHeaders;

                string responseString = Encoding.UTF8.GetString(e.Result);
                Debug.WriteLine("Server Response:" + responseString);
            }
            catch (WebException webException)
            {
                MessageBox.Show(webException.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Integer division truncates to whole kilobytes; for example, 1536 bytes sent shows as
            // 1 KB.
            Debug.WriteLine($"{e.BytesSent / 1024} KB from {e.TotalBytesToSend / 1024} KB, {e.ProgressPercentage} %");
            Debug.WriteLine($"RC {e.BytesReceived / 1024} KB");
        }

        #endregion

        #region Подтверждение получения(завершения обработки) пакета GET

        /// <summary>
        /// Подтверждение получения
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static async Task<ClientResult> ConfirmPackageReceivingAsync(string pid, string confirmId, bool fromAdmin = false, bool isFirstTime = true)
        {
            // Sends the confirmation GET for confirmId; pid is used only in log lines. Failures
            // come back in result.Exception with the response code and body kept, instead of being
            // thrown.
            ClientResult result = new ClientResult();
            // The suffix marks log lines written for the administrative mode.
            string admFlag = fromAdmin ? " (режим администрирования)" : "";
            try
            {
                using (var client = new HttpClientEx())
                {
                    result.RequestUrl = "api/sender/1.0.0/org/SMDO~1.0.0/package/confirm/" + confirmId;
                    var request = new HttpRequestMessage(HttpMethod.Get, result.RequestUrl);
                    TokenStorage.CheckToken(client);
                    ReceiverLogger.Instance.Write("Подтверждение пакета " + pid + ", confirmId: " + confirmId + admFlag +  "...");
                    var ts1 = DateTime.Now;
                    var response = await client.SendAsync(request);

                    // The measured time includes reading the body, because SendAsync without a
                    // completion option buffers the content before returning.
                    var ts2 = DateTime.Now - ts1;

                    result.ResponseCode = response.StatusCode;
                    result.ResponseJson = await response.Content.ReadAsStringAsync();

                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK: // 200
                        case System.Net.HttpStatusCode.Created: //  201
                        case System.Net.HttpStatusCode.NoContent: //  204
                            
                            ReceiverLogger.Instance.Write($"Подтверждение пакета {pid}: успешно, заняло - {ts2.TotalSeconds:N0} сек.");
                            result.Completed = true;
                            return result;

                        // The retry happens inside this try, and its own result, which may already
                        // hold an exception, is returned as is.
                        case System.Net.HttpStatusCode.Unauthorized when isFirstTime: // 401
                            TokenStorage.Expire();
                            return await ConfirmPackageReceivingAsync(pid, confirmId, fromAdmin, false);

                        default:
                            string err = $"Подтверждение пакета {pid}: {result.ResponseJson} ({result.ResponseCode})";
                            ReceiverLogger.Instance.Write(err);
                            // Thrown only to reach the catch below, which stores the root
                            // exception in the result.
                            throw new Exception(err);
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the root exception is kept, while the log line includes both the outer and
                // the root message.
                result.Exception = exception.GetRootException();
                ReceiverLogger.Instance.Write("Не удалось выполнить запрос: " + exception.Message + "; " + exception.GetRootMessage());
                return result;
            }
            return result;
        }
        #endregion

        #region Пересылка квитанции маршрутизатору

        /// <summary>
        /// Пересылка квитанции маршрутизатору
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        [Obsolete("возможно не используется")]
        public static async Task<ClientResult> SendReceiptToRouter(string json, bool isFirstTime = true)
        {
            // Posts the JSON to the package endpoint. The response code and body are stored for
            // every status. Any status other than 200, 201 or 204 falls out of the switch and
            // returns with the Completed flag not set, as does a second 401.
            ClientResult result = new ClientResult();
            try
            {
                using (var client = new HttpClientEx())
                {
                    HttpContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                    // The absolute URL comes from OpsInDb.Main.ApkUrl as it is when this call
                    // runs.
                    result.RequestUrl = OpsInDb.Main.ApkUrl + "/receiver/1.0.0/org/SMDO~1.0.0/package";
                    result.RequestJson = json;
                    TokenStorage.CheckToken(client);
                    var response = await client.PostAsync(result.RequestUrl, httpContent);
                    result.ResponseCode = response.StatusCode;
                    result.ResponseJson = await response.Content.ReadAsStringAsync();

                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK: // 200:
                        case System.Net.HttpStatusCode.Created: // 201
                        case System.Net.HttpStatusCode.NoContent: // не возвращается при регистрации пакета
                            result.Completed = true;
                            return result;
                        case System.Net.HttpStatusCode.Unauthorized when isFirstTime: // 401
                            TokenStorage.Expire();
                            return await SendReceiptToRouter(json, false);
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are not rethrown. The root one goes into the result and the full
                // exception is written to the sender log.
                result.Exception = exception.GetRootException();

                SenderLogger.Instance.Write(exception);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Synchronous counterpart of SendReceiptToRouter built on SendRequestSafe, with settings
        /// obtained from OpsInDb.Main.GetSS. If the send fails, SendRequestSafe gives "500" with a
        /// null body, so the result shows code 500 and the Completed flag is false.
        /// </summary>
        public static ClientResult SendReceiptToRouterNew(string json)
        {
            ClientResult result = new ClientResult();
            try
            {
                StoredSettings ss = OpsInDb.Main.GetSS("SendReceiptToRouterNew");
                Dictionary<RequestBuilderParameterType, string> parameters = new Dictionary<RequestBuilderParameterType, string>();
                parameters.Add(RequestBuilderParameterType.RegistrationTokenContent, json);
                string ec, url;
                // Token and request-building errors inside SendRequestSafe still propagate, and
                // the catch below stores them in the result.
                string res = SendRequestSafe(RequestType.Отправка_Тела_Квитанции, parameters, ss, out ec, out url);

                result.RequestJson = json;
                result.RequestUrl = url;
                // Only these three codes count as success. For example, "204" gives false even
                // though the body is kept.
                result.Completed = ec == "200" || ec == "201" || ec == "202";  // codes 200 -ok, 201 - ок, но повторно, 202 - в обработке
                // int.Parse works here because SendRequestSafe sets statusCode on every path that
                // returns.
                result.ResponseCode = (HttpStatusCode)(int.Parse(ec));
                result.ResponseJson = res;
            }
            catch (Exception exception)
            {
                result.Exception = exception.GetRootException();

                SenderLogger.Instance.Write(exception);
                return result;
            }
            return result;
        }

        #endregion

        #region Отправить пакет в маршрутизатор

        [Obsolete("возможно не используется")]
        public static async Task<ClientResult> SendReceiptToRouterForProcessingAsync(string packageId, bool isFirstTime = true)
        {
            ClientResult result = new ClientResult();
            try
            {
                using (var client = new HttpClientEx())
                {
                    // This is a GET on the package's send endpoint, with an absolute URL built
                    // from OpsInDb.Main.ApkUrl.
                    result.RequestUrl = OpsInDb.Main.ApkUrl + "/receiver/1.0.0/org/SMDO~1.0.0/package/" + packageId + "/send";

                    TokenStorage.CheckToken(client);
                    var response = await client.GetAsync(result.RequestUrl);
                    result.ResponseCode = response.StatusCode;
                    result.ResponseJson = await response.Content.ReadAsStringAsync();

                    // Any status other than the ones listed, including a second 401, returns with
                    // the code and body stored and the Completed flag not set.
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK: // 200:
                        case System.Net.HttpStatusCode.Created: // 201
                        case System.Net.HttpStatusCode.NoContent: //  204
                            result.Completed = true;
                            return result;
                        case System.Net.HttpStatusCode.Unauthorized when isFirstTime: // 401
                            TokenStorage.Expire();
                            return await SendReceiptToRouterForProcessingAsync(packageId, false);
                    }
                }

            }
            catch (Exception exception)
            {

                result.Exception = exception.GetRootException();
                SenderLogger.Instance.Write(exception);
                return result;
            }
            return result;

        }

        /// <summary>
        /// Runs synchronously through GetRequest. Because GetRequest reports every failure through
        /// its out values, ec always holds digits: the HTTP code, or "601" for an exception.
        /// </summary>
        public static ClientResult SendReceiptToRouterForProcessingAsyncNew(string packageId)
        {
            ClientResult result = new ClientResult();
            try
            {
                Dictionary<RequestBuilderParameterType, string> parameters = new Dictionary<RequestBuilderParameterType, string>();
                parameters.Add(RequestBuilderParameterType.PacketId, packageId);
                string ec, res;
                bool results = HttpContext.GetRequest(RequestType.Отправка_в_маршрутизатор, parameters, true, out ec, out res);
                // Unlike SendReceiptToRouterNew, 204 also counts as success here.
                result.Completed = ec == "200" || ec == "201" || ec == "202" || ec == "204";  // codes 200 -ok, 201 - ок, но повторно, 202 - в обработке
                result.RequestJson = "";
                result.RequestUrl = "url";
                // "601" is cast to HttpStatusCode as it is, so ResponseCode can hold a value that
                // is not a named member of the enum.
                result.ResponseCode = (HttpStatusCode)( int.Parse(ec));
                result.ResponseJson = res;
            }
            catch (Exception exception)
            {
                // Reached only if GetRequest or the parsing throws, since GetRequest itself
                // converts failures into out values.
                result.Exception = exception.GetRootException();
                SenderLogger.Instance.Write(exception);
                return result;
            }
            return result;

        }
        #endregion

    }
}
