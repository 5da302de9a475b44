/*
 * Declares the marker interface IApkObject with an empty abstract base, plus the two error shapes
 * ErrorsParser tries in turn: Fault wraps an ErrorMessage under "fault", and Error holds a bare
 * "message".
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public interface IApkObject {}
    
    public abstract class BaseApkObject : IApkObject
    {
        
    }
    
    public class Error
    {
        /// <summary>
        /// JsonRequired makes Newtonsoft throw when the key is absent or null, and ErrorsParser
        /// catches that and moves to the next shape.
        /// </summary>
        [JsonRequired]
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class ErrorMessage
    {
        [JsonRequired]
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonRequired]
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonRequired]
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class Fault
    {
        [JsonRequired]
        [JsonProperty("fault")]
        public ErrorMessage ErrorMessage { get; set; }
    }
}
