/*
 * One page of administrative procedures read from a JSON response, with its paging block.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelleVex.jalneLio {
	class PagingAnswerAp {
		[JsonProperty("data")]
		public List<AdministrativeProcedure> Data { get; set; }
		[JsonProperty("paging")]
		public Paging Paging { get; set; }

	}
}
