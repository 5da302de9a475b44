/*
 * Posts package queries to the sender endpoint and reports each outcome in a ClientResult.
 * GetPackagesAsync serializes the parameters, makes sure TokenStorage has a token on the client,
 * sends the request and branches on the status code. On 401 it expires the token, fetches a new
 * one and calls itself again with the same arguments. Cancellation comes back inside the result,
 * while every other failure is rethrown with a prefixed root message. GetFakePackagesAsync sends a
 * fixed query and throws when the service refuses access.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using GarbeVio;
using System.Net;
using SelleVex.Loggers;

namespace SelleVex.jalneLio
{
	public static class PackageReceiver
	{
		/// <summary>
		/// Passes straight through to GetPackagesAsync with the same parameters and cancellation
		/// token.
		/// </summary>
		public static async Task<ClientResult> GetPackagesAdminAsync(GetPackagesParameters parameters, CancellationToken ct)  {
			var result = await GetPackagesAsync(parameters, ct);
			return result;
		}

		public static async Task<ClientResult> GetPackagesAsync(GetPackagesParameters parameters, CancellationToken ct)
		{
			ClientResult result = new ClientResult();
			// The URL is stored first, so a result returned after cancellation still shows which
			// endpoint was called.
			result.RequestUrl = "api/sender/1.0.0/org/SMDO~1.0.0/package";

			try {
				using (HttpClientEx client = new HttpClientEx()) {
					string requestBodyJson = JsonConvert.SerializeObject(parameters);
					result.RequestJson = requestBodyJson;
					var request = new HttpRequestMessage(HttpMethod.Post, result.RequestUrl);
					request.Content = new StringContent(requestBodyJson, Encoding.UTF8, "application/json");
					// Ensures the client carries a token before sending. The false flag here
					// differs from the true passed after a 401 below.
					await TokenStorage.CheckTokenAsync(client, false);
					var response = await client.SendAsync(request, ct);

					result.ResponseCode = response.StatusCode;
					switch (response.StatusCode) {
						case HttpStatusCode.OK: {
							string jsonString = await response.Content.ReadAsStringAsync();
							result.Completed = true;
							result.ResponseJson = jsonString;
							return result;
						}
						// A 401 discards the stored token, fetches a new one and retries through a
						// fresh call. The retry builds a new client and request message, because a
						// sent HttpRequestMessage cannot be sent again.
						case HttpStatusCode.Unauthorized:
							TokenStorage.Expire();
							await TokenStorage.CheckTokenAsync(client, true);
							return await GetPackagesAsync(parameters, ct);
						// This throw is caught by the general handler below, so callers see
						// "GetPackagesAsync: " followed by the root message, not this result.
						case HttpStatusCode.InternalServerError: {
							string jsonString = await response.Content.ReadAsStringAsync();
							ReceiverLogger.Instance.Write("GetPackagesAsync: " + jsonString, "GetPackagesAsync");
							result.Completed = true;
							result.ResponseJson = null;
							throw new Exception($"{response.StatusCode}: {jsonString}");
						}
						// A 403 is logged and returned as Completed with a null ResponseJson, so
						// callers can tell it apart from success only through ResponseCode.
						case HttpStatusCode.Forbidden: {
							string jsonString = await response.Content.ReadAsStringAsync();
							ReceiverLogger.Instance.Write("GetPackagesAsync: " + jsonString, "GetPackagesAsync");
							result.Completed = true;
							result.ResponseJson = null;
							return result;
						}
						// Any other status is logged and turned into an exception, which the outer
						// handler wraps as well.
						default: {
							string err = await response.Content.ReadAsStringAsync();
							ReceiverLogger.Instance.Write("GetPackagesAsync: " + err, "GetPackagesAsync");
							throw ExThrower.UnProcessedStatusCode(response.StatusCode, "GetPackagesAsync");
						}
					}
				}
			}
			catch (TaskCanceledException ex) {
				// Cancellation, including an HttpClient timeout, which surfaces as
				// TaskCanceledException, returns the partial result with Completed still false.
				result.Exception = ex;
				return result;
			}
			catch (Exception ex) {
				// Every other exception, including those thrown in the switch above, becomes a new
				// Exception carrying only the prefix and the root message, without the original as
				// inner exception.
				throw new Exception("GetPackagesAsync: " + ex.GetRootMessage());
			}
		}

		public static async Task GetFakePackagesAsync() {
			// Builds a fixed query with constructor arguments 1, 1, true and tomorrow's date.
			var parameters = new GetPackagesParameters(1, 1, true, DateTime.Today.AddDays(1));
			using (HttpClientEx client = new HttpClientEx()) {
				string requestBodyJson = JsonConvert.SerializeObject(parameters);
				var request = new HttpRequestMessage(HttpMethod.Post, "api/sender/1.0.0/org/SMDO~1.0.0/package");
				request.Content = new StringContent(requestBodyJson, Encoding.UTF8, "application/json");
				// Uses the stored header as it is, without CheckTokenAsync, so no token refresh or
				// retry happens in this method.
				client.DefaultRequestHeaders.Authorization = TokenStorage.AuthHeaderValue;
				var response = await client.SendAsync(request);
				var code = response.StatusCode;
				var responseText = await response.Content.ReadAsStringAsync();
				// OK, Created, Accepted and NoContent count as success. 401, 403 and 503 give one
				// fixed access message, and any other code throws the raw response text.
				switch (code) {
					case HttpStatusCode.OK:
					case HttpStatusCode.Created:
					case HttpStatusCode.Accepted:
					case HttpStatusCode.NoContent:
						break;
					case HttpStatusCode.Unauthorized:
					case HttpStatusCode.Forbidden:
					case HttpStatusCode.ServiceUnavailable:
						throw new Exception(
							"Сервис API не доступен вашей организации в АИС МВ. Обратитесь за консультацией по т.8-000-000-00-00.");
					default:
						throw new Exception(responseText);
				}
			}
		}
	}
}
