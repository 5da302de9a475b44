/*
 * Short JSON view of a procedure with code, SMDO code and short name as public fields.
 */
using Newtonsoft.Json;

namespace SelleVex.jalneLio
{
	public class ShortAP
	{
		[JsonProperty("code")]
		public string Code;

		[JsonProperty("smdoCode")]
		public string SmdoCode;

		[JsonProperty("short_name_ap")]
		public string ShortName;
	}
}
