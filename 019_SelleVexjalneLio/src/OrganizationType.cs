/*
 * Holds an organization type as a plain pair of integer code and name.
 */
namespace SelleVex.jalneLio {
	public class OrganizationType {
		public int code { get; set; }
		public string name { get; set; }
	}
}
