/*
 * Describes one attachment: id, size, name, antivirus and signature flags with their time stamps,
 * and its signatures.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class OutAttachment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("antivirus")]
        public bool Anivirus { get; set; }

        [JsonProperty("antivirusStmp")]
        public DateTime AntivirusStamp { get; set; }

        [JsonProperty("eds")]
        public bool IsHaveEds { get; set; }

        [JsonProperty("edsStmp")]
        public DateTime EdsStamp { get; set; }

        /// <summary>
        /// JsonRequired makes Json.NET throw when this list is missing or null, both when reading
        /// and when writing the attachment.
        /// </summary>
        [JsonRequired]
        [JsonProperty("sign")]
        public List<Signature30> Signatures { get; set; }
    }
}
