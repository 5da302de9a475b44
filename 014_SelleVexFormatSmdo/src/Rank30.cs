using System;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    [JsonObject, Serializable]
    /// <summary>
    /// Должность и статус государственной службы лица
    /// </summary>
    public sealed class Rank30
    {
        /// <summary>
        /// Человекочитаемое значение признака
        /// </summary>
        [JsonProperty("value", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }
}
