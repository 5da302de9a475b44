using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// резолюция (входящие данные)
    /// </summary>
	public sealed class RegHistory30
	{
		/// <summary>
		/// идентификатор внутреннего документа, к которому прикреплен файл (входящие данные)
		/// </summary>
		[JsonProperty("idnumber")]
		public string IdNumber { get; set; }

		[JsonProperty("organizationOnly", Required = Required.Always)]
		public OrganizationOnly30 OrganizationOnly { get; set; }

		[JsonProperty("regNumber", Required = Required.Always)]
		public RegNumber30 RegNumber { get; set; }

	}
}
