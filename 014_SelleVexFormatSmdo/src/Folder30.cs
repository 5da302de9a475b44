/*
 * Describes one folder of added documents: a contents text, an integer add type, its transferred
 * files, a note and a single reference. Add_type serializes as 0 when unset.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class Folder30
    {
        [JsonProperty("contents")]
        public string Contents { get; set; }

        [JsonProperty("add_type")]
        public int Add_type { get; set; }

        [JsonProperty("docTransfer")]
        public List<DocTransfer30> DocTransfer { get; set; }

        [JsonProperty("note")]
        public Note30 Note { get; set; }

        [JsonProperty("referred")]
        public Referred30 Referred { get; set; }
    }
}
