/*
 * JSON paging block giving the current page, its size limit and whether earlier or later pages
 * exist.
 */
using Newtonsoft.Json;

namespace SelleVex.jalneLio
{
	public class Paging
	{
		[JsonProperty("page")]
		public int Page { get; set; }

		[JsonProperty("limit")]
		public int Limit { get; set; }

		[JsonProperty("hasPrevious")]
		public bool HasPrevious { get; set; }

		[JsonProperty("hasNext")]
		public bool HasNext { get; set; }
	}
}
