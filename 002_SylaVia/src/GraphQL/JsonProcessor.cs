using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SylaVia
{
	/// <summary>
	/// Разбор ответов GraphQL
	/// </summary>
	public static class JsonProcessor
	{
		/// <summary>
		/// Первое (в порядке обхода в глубину) скалярное значение под "data", null — если его нет
		/// </summary>
		public static object FindFirstValue(string json)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			JToken root;
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				root = JToken.ReadFrom(reader);
			return ((root as JObject)?["data"] as JContainer)?.Descendants().OfType<JValue>().FirstOrDefault()?.Value;
		}
	}
}
