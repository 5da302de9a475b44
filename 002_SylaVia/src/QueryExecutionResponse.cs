/*
 * Holds one HTTP query result: the status code, raw body, that body parsed as untyped JSON, an
 * indented re-serialization of it, and elapsed milliseconds, all fixed at construction.
 */
using System.Net;

namespace SylaVia
{
    public sealed class QueryExecutionResponse
    {
        internal QueryExecutionResponse (HttpStatusCode statusCode, string sourceContent, long elapsedMs) {
            this.StatusCode = statusCode;
            this.Content = sourceContent;
            if (false == string.IsNullOrEmpty(sourceContent)) {
                this.Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(sourceContent);
            }

            // With null or empty content Obj stays null, so ContentIntended becomes the JSON text
            // null.
            this.ContentIntended = Newtonsoft.Json.JsonConvert.SerializeObject(this.Obj, Newtonsoft.Json.Formatting.Indented);
            this.ElapsedMs = elapsedMs;
        }


        public HttpStatusCode StatusCode { get; }
        public string Content { get; }
        public string ContentIntended { get; }
        public object Obj { get; }

        public long ElapsedMs { get; }



    }
}
