using System;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject, Serializable]
    /// <summary>
    /// Дата подписи
    /// </summary>
    public sealed class SignDate30
    {
        /// <summary>
        /// Человекочитаемое значение признака
        /// </summary>
        [JsonProperty("value", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }
}
