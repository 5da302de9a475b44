/*
 * One page of Subscriber records read from a JSON response, with its paging block.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelleVex.jalneLio {
	public class PagingAnswerOrg {

		[JsonProperty("data")]
		public List<Subscriber> Data { get; set; }
		[JsonProperty("paging")]
		public Paging Paging { get; set; }
	}
}
