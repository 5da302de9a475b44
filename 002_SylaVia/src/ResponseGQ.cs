/*
 * Targets for JSON deserialization: an untyped "data" payload plus an "errors" array whose entries
 * carry only a message.
 */
using Newtonsoft.Json;

namespace SylaVia {
    public sealed class ResponseGQ {
        [JsonProperty("data")]
        public dynamic Data { get; set; }
        [JsonProperty("errors")]
        public Error_data[] Errors { get; set; }
    }
    public sealed class Error_data {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
