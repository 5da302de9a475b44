/*
 * Core document model: identification, type, registration, parent link, confidentiality,
 * references, transfers, registration history, authors, validators and writer. It takes part in
 * IReferredsContainer through Referreds, which maps the JSON key "referred".
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InDocument30 : IReferredsContainer
    {
        public string IdNumber { get; set; }
        public DocumentZoneType Type { get; set; }
        public string Kind { get; set; }
        /// <summary>
        /// Non-nullable, so a missing pages value leaves 0.
        /// </summary>
        public int Pages { get; set; }
        public string Title { get; set; }
        public string Annotation { get; set; }
        /// <summary>
        /// Nullable enum, so an absent collection stays null instead of taking the enum's default
        /// member.
        /// </summary>
        public CollectivityKind? Collection { get; set; }
        public InRegNumber30 RegNumber { get; set; }
        public InDocParent30 DocParent { get; set; }
        public InConfident30 Confident { get; set; }
        [JsonProperty("referred")]
        public List<InReferred30> Referreds{ get; set; }
        public List<InDocNumber30> DocNumber { get; set; }
        public List<InDocTransfer30> DocTransfer { get; set; }
        public List<InRegHistory30> RegHistory { get; set; }
        public List<InAuthor30> Author { get; set; }
        public List<InValidator30> Validator { get; set; }
        public InWriter30 Writer { get; set; }
    }
}
