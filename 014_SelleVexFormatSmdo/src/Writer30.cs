/*
 * Writer block for JSON output. The constructor wraps the given text in an Organization30 through
 * organization_string, while PrivatePerson stays null and, with NullValueHandling.Ignore, is left
 * out of the serialized output.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class Writer30
	{
        public Writer30(string sendTo)
        {
            this.Organization = new Organization30() { organization_string = sendTo };
        }

		[JsonProperty("organization", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
		public Organization30 Organization { get; set; }

		[JsonProperty("privatePerson", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public PrivatePerson30 PrivatePerson { get; set; }
	}
}
