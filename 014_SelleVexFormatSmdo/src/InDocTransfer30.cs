/*
 * Describes one transferred file: name, operating system, type and version, charset, description,
 * timestamps, inline data and signatures. Each member is mapped to an explicit lower-case JSON
 * key.
 */
namespace SelleVex.FormatSmdo
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InDocTransfer30
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("os")]
        public string Os { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Nullable, so an absent or null ordernum stays null instead of becoming 0. Created and
        /// Modified follow the same rule.
        /// </summary>
        [JsonProperty("ordernum")]
        public int? OrderNum { get; set; }
        [JsonProperty("type_ver")]
        public string TypeVer { get; set; }
        [JsonProperty("char_set")]
        public string CharSet { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("created")]
        public DateTime? Created { get; set; }
        [JsonProperty("modified")]
        public DateTime? Modified { get; set; }
        [JsonProperty("data")]
        public InData30 Data { get; set; }
        /// <summary>
        /// The singular "signature" key is read as a list of signatures.
        /// </summary>
        [JsonProperty("signature")]
        public List<InSignature30> Signatures { get; set; }
    }
}
