/*
 * Describes one transferred file. It holds the name, type and type version, character set, order
 * number, creation and modification stamps kept as text, the content as Data30, and a list of
 * signatures.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class DocTransfer30
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("os")]
        public string Os { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// OrderNum is a non-nullable int, so a value that is never set is written as 0.
        /// </summary>
        [JsonProperty("ordernum")]
        public int OrderNum { get; set; }

        [JsonProperty("type_ver")]
        public string TypeVer { get; set; }

        [JsonProperty("char_set")]
        public string CharSet { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }

        [JsonProperty("data")]
        public Data30 Data { get; set; }

        [JsonProperty("signature")]
        public List<Signature30> Signature { get; set; }
    }
}
