/*
 * Request parameters that carry only the token RequestBuilder checks before building a request.
 */
namespace SelleVex.jalneLio {
	public class BaseParameters : IRequestParameters {

		public string Token { get; set; }
	}
}
