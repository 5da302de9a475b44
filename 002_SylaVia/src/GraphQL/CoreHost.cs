using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GarbeVio;
using SylaVia.GraphQL;

namespace SylaVia
{
	/// <summary>
	/// Сессия подключения провайдера графа к CoreHost (одна на приложение) поверх <see cref="CoreHostV2"/>
	/// </summary>
	/// <remarks>
	/// Содержимое файла (поле refFile.contents) сервер отдаёт строкой base64,
	/// данные ЭЦП (поле refFileEds.edsData) — текстом подписи, как он сохранён (base64 либо PEM PKCS7).
	/// </remarks>
	public static class CoreHost
	{
		private static CoreHostV2 _host;

		private static CoreHostV2 Host
		{
			get
			{
				if (_host == null)
					throw new InvalidOperationException("Не выполнено подключение к СЭД (граф).");
				return _host;
			}
		}

		/// <summary>
		/// Задаёт сервер CoreHost (с протоколом https:// или без него)
		/// </summary>
		public static void Init(string server)
		{
			_host = new CoreHostV2(server);
		}

		public static Task LoginAsync(string user, string pass) => Host.LoginAsync(user, pass);

		public static Task LogoutAsync() => Host.LogoutAsync();

		public static Task<QueryExecutionResponse> ExecuteAsync(QueryContainer qc, string urlParameters = null) => Host.ExecuteInternalAsync(qc, urlParameters);

		/// <summary>
		/// <see cref="HttpClient"/> текущей сессии (хранит cookie авторизации)
		/// </summary>
		public static HttpClient LastSession => Host.CustomClient;

		public static string QueryUrl => Host.QueryUrl;

		/// <summary>
		/// Адрес сервера, оканчивается на "/"
		/// </summary>
		public static string BaseUrl => Host.BaseUrl;

		/// <summary>
		/// Пишет в лог запрос, на который сервер ответил ошибкой
		/// </summary>
		public static void WriteBadRequest(string request, string response)
		{
			ExternalLogger.WriteWithIgnore($"Ошибка выполнения запроса к СЭД:\r\n{request}\r\nОтвет:\r\n{response}", nameof(WriteBadRequest));
		}

		/// <summary>
		/// Сохраняет содержимое файла РК в папку (при addGuidFolder — во вложенную папку с уникальным именем) под именем description
		/// </summary>
		/// <returns>Полный путь к файлу</returns>
		public static Task<string> GetFileAsync(string targetFolder, dynamic contents, dynamic description, bool addGuidFolder)
		{
			string folder = addGuidFolder ? Path.Combine(targetFolder, Guid.NewGuid().ToString()) : targetFolder;
			return GetFileEPAsync(folder, contents, (string)Convert.ToString(description));
		}

		/// <summary>
		/// Сохраняет содержимое файла РК в папку path под именем name
		/// </summary>
		/// <returns>Полный путь к файлу</returns>
		public static async Task<string> GetFileEPAsync(string path, dynamic contents, string name)
		{
			Directory.CreateDirectory(path);
			string filePath = Path.Combine(path, name);
			byte[] bytes = Convert.FromBase64String((string)Convert.ToString(contents));
			using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				await fs.WriteAsync(bytes, 0, bytes.Length);
			return filePath;
		}

		/// <summary>
		/// Данные ЭЦП: исходный текст и подпись в base64 (без заголовков PEM и переводов строк), как для EAPI
		/// </summary>
		public static async Task<GrafEds> GetEdsByBlobAsync(dynamic edsData)
		{
			string raw = Convert.ToString(edsData);
			string tmp = Path.GetTempFileName();
			try
			{
				using (var sw = new StreamWriter(tmp))
					await sw.WriteAsync(raw);
				return new GrafEds(raw, Base64Helper.GetSigInBase64(tmp));
			}
			finally
			{
				File.Delete(tmp);
			}
		}
	}
}
