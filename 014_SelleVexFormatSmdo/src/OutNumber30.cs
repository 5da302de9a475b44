using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// исходящий номер (входящие данные)
    /// </summary>
	public sealed class OutNumber30
	{
        [JsonProperty("regNumber")]
        public RegNumber30 RegNumber { get; set; }
	}
}
