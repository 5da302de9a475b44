/*
 * Holds the main document of a message body: identifying and descriptive scalars, registration and
 * parent references, confidentiality, lists of references, numbers, transferred files,
 * registration history, authors and validators, and one writer.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class Document30
    {
        /// <summary>
        /// These scalars have no JsonProperty attribute, so under default Json.NET settings their
        /// names as written, such as idnumber, become the JSON keys.
        /// </summary>
        public string idnumber { get; set; }

        /// <summary>
        /// type and pages are non-nullable ints and serialize as 0 when never set.
        /// </summary>
        public int type { get; set; }

        public string kind { get; set; }

        public int pages { get; set; }

        public string title { get; set; }

        public string annotation { get; set; }

        public string collection { get; set; }

        [JsonProperty("regNumber")]
        public RegNumber30 RegNumber { get; set; }

        [JsonProperty("docParent")]
        public DocParent30 DocParent { get; set; }

        [JsonProperty("confident")]
        public Confident30 Confident { get; set; }

        [JsonProperty("referred")]
        public List<Referred30> Referred { get; set; }

        [JsonProperty("docNumber")]
        public List<DocNumber30> DocNumber { get; set; }

        [JsonProperty("docTransfer")]
        public List<DocTransfer30> DocTransfer { get; set; }

        [JsonProperty("regHistory")]
        public List<RegHistory30> RegHistory { get; set; }

        [JsonProperty("author")]
        public List<Author30> Author { get; set; }

        [JsonProperty("validator")]
        public List<Validator30> Validator { get; set; }

        [JsonProperty("writer")]
        public Writer30 Writer { get; set; }
    }
}
