/*
 * Holds a procedure record read from JSON and exposes it as an IOrganization. Name, Id and ApCode
 * back the interface members, and the rest return fixed values.
 */
using Newtonsoft.Json;

namespace SelleVex.jalneLio
{
	public class AdministrativeProcedure: IOrganization
	{
		[JsonProperty("codeSMDO")]
		public string SmdoCode { get; set; }

		[JsonProperty("codeAP")]
		public string ApCode { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("owner")]
		public string Owner { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("unp")]
		public string Unp { get; set; }

		/// <summary>
		/// FullName turns a null Name into an empty string, but ShortName passes null through
		/// unchanged.
		/// </summary>
		public string FullName =>
			Name ?? "";
		public string ShortName =>
			Name;
		public string NsesId => Id;
		public string Code => ApCode ?? "";

		public string SystemVersion
		{
			get => "";
		}

		public string FullAdress
		{
			get => "";
		}

		public bool IsActual()
		{
			return true;
		}
		public bool? IsReal { get; set; } = true;
	}
}
