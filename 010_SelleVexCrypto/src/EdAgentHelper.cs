/*
 * Wraps requests to an external agent process as JSON over a PipeClient, plus a check that starts
 * the agent when no EdAgent process is found. Every public request method first polls a shared
 * in-progress flag, then builds a CA_Request and passes it to Send or SendAsync, which serialize
 * access through one semaphore. Requests go to one of three pipe names (MAIN, HASH or FORM)
 * depending on the operation. Replies come back as strings that are returned as-is, compared, or
 * deserialized into result models.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VellaDor;
using GarbeVio;
using SelleVex.Loggers;
using Newtonsoft.Json;

namespace SelleVex.Crypto
{
    // ReSharper disable once InconsistentNaming
    public static class EdAgentHelper
    {
        /// <summary>
        /// Set only while Send or SendAsync holds the semaphore, and polled by the public methods
        /// before they queue their request.
        /// </summary>
        static bool _pipeRequestInProgress = false;
        /// <summary>
        /// One permit, shared by Send and SendAsync, so a synchronous and an asynchronous request
        /// can never be on a pipe at the same time.
        /// </summary>
        static readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Returns at once if any EdAgent process exists; otherwise starts EdAgent.exe and looks
        /// for it three times, sleeping 500 ms after each miss, so it gives up after about 1.5 s.
        /// </summary>
        public static void CheckAgentIsRunning()
        {
            try
            {
                var p = Process.GetProcessesByName("EdAgent").FirstOrDefault();
                if (p == null)
                {
                    Process.Start("EdAgent.exe");
                    int tryes = 3;
                    while (tryes > 0)
                    {
                        p = Process.GetProcessesByName("EdAgent").FirstOrDefault();
                        if (p == null) { Thread.Sleep(500); tryes--; } else return;
                    }
                    // This throw is inside the try, so it is logged by the catch below before
                    // reaching the caller.
                    throw new Exception("Не удалось запустить EdAgent.exe");
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.Write($"CheckAgentIsRunning error: {ex.Message}", nameof(CheckAgentIsRunning));
                // Rethrows after logging, so callers still see the original failure, including a
                // failed Process.Start.
                throw;
            }
        }

#region Система асинхронного взаимодействия с EdAgentCOM

        /// <summary>
        /// Holds the semaphore for the whole round trip; the finally clears the flag and releases
        /// the permit even when the pipe or serialization throws, otherwise every later request
        /// would block forever.
        /// </summary>
        static string Send(string pipeName, CA_Request car)
        {
            _sendLock.Wait();
            try
            {
                _pipeRequestInProgress = true;
                using (var pc = new PipeClient(pipeName))
                {
                    var req = JsonConvert.SerializeObject(car);
                    var ans = pc.Send(req);
                    TraceLogger.Instance.Write($"answer: {ans}", nameof(Send));
                    return ans;
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.Write($"error: {ex.Message}", nameof(Send));
                throw;
            }
            finally
            {
                _pipeRequestInProgress = false;
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Same sequence as Send but awaits both the permit and the reply, so waiting callers do
        /// not block a thread.
        /// </summary>
        static async Task<string> SendAsync(string pipeName, CA_Request car)
        {
            await _sendLock.WaitAsync();
            try
            {
                _pipeRequestInProgress = true;
                using (var pc = new PipeClient(pipeName))
                {
                    var req = JsonConvert.SerializeObject(car);
                    string response = await pc.SendAsync(req);
                    TraceLogger.Instance.Write($"answer: {response}", nameof(SendAsync));
                    return response;
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.Write($"error: {ex.Message}", nameof(SendAsync));
                throw;
            }
            finally
            {
                _pipeRequestInProgress = false;
                _sendLock.Release();
            }
        }

        public static void IsAvConnected()
        {
            while (_pipeRequestInProgress) Thread.Sleep(100);
            // Any reply other than SUCCESS, compared with EqualsIgnoreCase, becomes the message of
            // the thrown exception.
            var response = Send("MELVILIA_PIPE_MAIN", new CA_Request(CA_RequestKind._00_IsAvConnected, new string[0]));
            if (response.EqualsIgnoreCase("SUCCESS")) return;
            throw new Exception(response);
        }

        /// <summary>
        /// Same success rule as IsAvConnected, using the asynchronous path.
        /// </summary>
        public static async Task ReconnectAsync()
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var result = await SendAsync("MELVILIA_PIPE_MAIN", new CA_Request(CA_RequestKind._01_Reconnect, new string[0]));
            if (result.EqualsIgnoreCase("SUCCESS")) return;
            throw new Exception(result);
        }

        public static async Task<string> CalcBeltOfStringAsync(string sourceStr)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._10_CalcBeltOfString, new string[] { sourceStr });
            var result = await SendAsync("MELVILIA_PIPE_HASH", req);
            return result;
        }
        
        /// <summary>
        /// Asks the HASH pipe for the string's value and compares the expected value against the
        /// reply with EqualsIgnoreCase.
        /// </summary>
        public static async Task<bool> CheckBeltOfStringAsync(string sourceStr, string hashToCompare)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._10_CalcBeltOfString, new string[] { sourceStr });
            var hash = await SendAsync("MELVILIA_PIPE_HASH", req);
            return hashToCompare.EqualsIgnoreCase(hash);
        }
        
        /// <summary>
        /// Same comparison as CheckBeltOfStringAsync, but the agent is given a file path to compute
        /// from.
        /// </summary>
        public static async Task<bool> CheckBeltOfFileAsync(string pathToFile, string hashToCompare)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._20_CalcBeltOfFile, new string[] { pathToFile });
            var hash = await SendAsync("MELVILIA_PIPE_HASH", req);
            return hashToCompare.EqualsIgnoreCase(hash);
        }
        
        public static async Task<string> CalcBeltOfFileAsync(string pathToFile)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._20_CalcBeltOfFile, new string[] { pathToFile });
            var hash = await SendAsync("MELVILIA_PIPE_HASH", req);
            return hash;
        }
        
        public static async Task<AvCmResultModel> VerifyFileWithEdsAsBase64Async(string pathToFile, string sigStrAsBase64)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._30_VerifyFileEdsAsBase64, new string[] { pathToFile, sigStrAsBase64 });
            var responseStr = await SendAsync("MELVILIA_PIPE_MAIN", req);
            var response = JsonConvert.DeserializeObject<AvCmResultModel>(responseStr);
            return response;
        }
        
        /// <summary>
        /// The flag is sent as its enum name through ToString, for example "DEFAULT" when the
        /// default is used.
        /// </summary>
        public static async Task<AvCmResultModel> VerifyFileWithEdsAsFileAsync(string pathToFile, string pathToSig, AvCmVerifySignFlag flag = AvCmVerifySignFlag.DEFAULT)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._40_VerifyFileEdsAsFile, new string[] { pathToFile, pathToSig, flag.ToString() });
            var responseStr = await SendAsync("MELVILIA_PIPE_MAIN", req);
            var response = JsonConvert.DeserializeObject<AvCmResultModel>(responseStr);
            return response;
        }

#region Только взаимодействие с EdAgentForm

        /// <summary>
        /// The first argument is "av" when useAv is true and "kp" otherwise. acSerials are joined
        /// with "&lt;!&gt;", so {"A","B"} is sent as "A&lt;!&gt;B" and an empty array as an empty
        /// string.
        /// </summary>
        public static async Task<AvCmResultModel> CreateSignAsync(bool useAv, string datFilePath, string sigFilePath, string certSerial, string[] acSerials)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._50_CreateSign, new string[] { useAv ? "av" : "kp", datFilePath, sigFilePath, certSerial, string.Join("<!>", acSerials) });
            var responseStr = await SendAsync("MELVILIA_PIPE_FORM", req);
            var response = JsonConvert.DeserializeObject<AvCmResultModel>(responseStr);
            return response;
        }

        /// <summary>
        /// Sigs are packed with the same "&lt;!&gt;" separator, and the reply is awaited only so
        /// that the call completes after the agent answers; its content is ignored.
        /// </summary>
        public static async Task ViewSignInfoAsync(string datFilePath, string filename, string[] sigs)
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._60_ShowSigInfo, new string[] { datFilePath, filename, string.Join("<!>", sigs) });
            await SendAsync("MELVILIA_PIPE_FORM", req);
        }

        public static async Task<Certificate_M87> SelectCertAsync()
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._70_SelectCert, new string[0]);
            var str = await SendAsync("MELVILIA_PIPE_FORM", req);
            // A null or empty reply yields null instead of being deserialized.
            if (string.IsNullOrEmpty(str)) return null;
            var result = JsonConvert.DeserializeObject<Certificate_M87>(str);
            return result;
        }

#endregion

#region Только взаимодействие с EdAgentCOM

        /// <summary>
        /// Sent on the MAIN pipe; the reply is expected to be a JSON array of certificates.
        /// </summary>
        public static async Task<Certificate_M87[]> GetCertsAsync()
        {
            while (_pipeRequestInProgress) await Task.Delay(100);
            var req = new CA_Request(CA_RequestKind._80_GetCerts, new string[0]);
            var str = await SendAsync("MELVILIA_PIPE_MAIN", req);
            var result = JsonConvert.DeserializeObject<Certificate_M87[]>(str);
            return result;
        }

#endregion

#endregion
    }
}
