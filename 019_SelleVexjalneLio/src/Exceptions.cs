/*
 * Exception types for attachment, authorization, GET-request and request-parameter errors, plus a
 * helper that builds an exception for an unhandled HTTP status.
 */
using System;
using System.Net;

namespace SelleVex.jalneLio
{
    /// <summary>
    /// Neither constructor passes a message or inner exception to the base class, so the cause is
    /// reachable only through Ex and Message is the default text.
    /// </summary>
    public sealed class AtachFileException : Exception
    {
        public AtachFileException(int responseCode, string jsonResult, Exception ex)
        {
            ResponseCode = responseCode;
            JsonResult = jsonResult;
            Ex = ex;
        }
        /// <summary>
        /// The status enum is cast to its numeric code, so both constructors fill ResponseCode the
        /// same way.
        /// </summary>
        public AtachFileException(HttpStatusCode statusCode, string jsonResult, Exception ex)
        {
            ResponseCode = (int)statusCode;
            JsonResult = jsonResult;
            Ex = ex;
        }
        public int ResponseCode { get; }
        public string JsonResult { get; }
        public Exception Ex { get; }
    }
    public sealed class AutorizationException:Exception
    {
        public AutorizationException(string msg) : base(msg) { }
    }
    public class GetRequestException : Exception
    {
        /// <summary>
        /// The response code is kept as a string, and both properties stay settable after
        /// construction.
        /// </summary>
        public GetRequestException(string responseCode, string answer)
        {
            ResponseCode = responseCode;
            Answer = answer;
        }
        public string ResponseCode { get; set; }
        public string Answer { get; set; }
    }
    public class WrongRequestParametersException : Exception
    {
        public WrongRequestParametersException(string message) : base(message) { }
    }
    public static class ExThrower
    {
        /// <summary>
        /// Returns the exception rather than throwing it. CallerMemberName fills source1 with the
        /// calling member's name, so a call from Load yields a message ending in [Load].
        /// </summary>
        public static Exception UnProcessedStatusCode(System.Net.HttpStatusCode statusCode, [System.Runtime.CompilerServices.CallerMemberName]string source1="")
        {
            return new Exception($"Статус '{statusCode}' не обработан [{source1}]");
        }
    }
}
