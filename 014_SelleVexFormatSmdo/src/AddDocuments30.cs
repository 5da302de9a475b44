/*
 * Wraps the list of folders of added documents sent with a body.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class AddDocuments30
    {
        [JsonProperty("folder")]
        public List<Folder30> Folder { get; set; }
    }
}
