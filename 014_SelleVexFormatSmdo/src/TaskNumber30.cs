using System;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// документ с рег. номером
    /// </summary>
    public sealed class TaskNumber30
    {
        /// <summary>
        /// номер
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
		/// дата регистрации. По умолчанию, на основе даты регистрации входящего документа.
		/// </summary>
		[JsonProperty("taskDate")]
		public DateTime TaskDate { get; set; }
    }
}
