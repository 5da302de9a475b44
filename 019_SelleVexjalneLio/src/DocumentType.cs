/*
 * A selectable document type serialized with Newtonsoft.Json, with two members kept out of the
 * JSON.
 */
using Newtonsoft.Json;

namespace SelleVex.jalneLio
{
    public class DocumentType : BaseSelectable
    {
        public string id { get; set; }
        public string name { get; set; }
        public string docCode { get; set; }
        public string rowId { get; set; }
        /// <summary>
        /// Falls back to id when rowId is null or empty, so rowId "" with id "7" yields "7".
        /// </summary>
        [JsonIgnore] public string idRowId => string.IsNullOrEmpty(rowId) ? id : rowId;
        [JsonIgnore] public bool IsExistInSed { get; set; }

        public override string ToString() { return name; }
    }
}
