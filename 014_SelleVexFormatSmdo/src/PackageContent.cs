using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// письмо (входящие данные)
    /// </summary>
	public sealed class PackageContent
	{
        /// <summary>
        /// конверт
        /// </summary>
        [JsonProperty("envelop")]
        public Envelop30 Envelop { get; set; }
	}
}
