/*
 * Builds the outer acknowledgement package. The constructor stamps the send time, sets the parent
 * id and starts an empty receiver list, while PackageId, HeaderId and Body are assigned
 * afterwards.
 */
using SelleVex.Extensions;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class OutAck : BaseApkObject
    {
        public OutAck(DateTime dateSent, string parentId)
        {
            // ToUniversalTime treats an unspecified or local DateTime as local time. T and Z in
            // the pattern are literal characters.
            DateSent = dateSent.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            ParentId = parentId;
            Receivers = new List<OutDocumentAdressate>();
        }

        [JsonProperty("to")]
        public List<OutDocumentAdressate> Receivers { get; set; }

        [JsonProperty("packageId")]
        public string PackageId { get; set; }

        [JsonProperty("headerId")]
        public string HeaderId { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonProperty("dateSent")]
        public string DateSent { get; set; }

        [JsonProperty("body")]
        public OutAck_Body Body { get; set; }
    }
}
