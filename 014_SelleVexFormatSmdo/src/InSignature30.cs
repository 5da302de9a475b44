/*
 * Holds one incoming signature: key id, signer, optional signing time, operation type, original
 * signature text and the raw signature bytes.
 */
using Newtonsoft.Json;

using System;
namespace SelleVex.FormatSmdo
{
    public sealed class InSignature30
    {
        [JsonProperty("keyid")]
        public string KeyId { get; set; }

        [JsonProperty("signer")]
        public string Signer { get; set; }

        [JsonProperty("signtime")]
        public DateTime? SignTime { get; set; }

        [JsonProperty("operation_type")]
        public string OperationType { get; set; }

        [JsonProperty("orig_signature")]
        public string OrigSignature { get; set; }

        /// <summary>
        /// Json.NET reads and writes a byte array as a base64 string.
        /// </summary>
        [JsonProperty("value")]
        public byte[] Value { get; set; }
    }
}
