/*
 * Downloads update data through WebClient instances from WebClientHelper, so every request carries
 * the same network credentials. Strings, files or parsed NewVersionInfo objects come back from the
 * address. The variants differ in how they treat failure: throwing, returning null, retrying, or
 * showing an error box and returning null.
 */
using GarbeVio;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace EdUpdater
{
	public static class Grabber
	{
		/// <summary>
		/// Any download failure, or the "no data" exception from DownloadStringCustom, reaches the
		/// caller unchanged. If the JSON is the literal null, the result is null.
		/// </summary>
		internal static NewVersionInfo GetUpdateInfo(string url)
		{
			return JsonConvert.DeserializeObject<NewVersionInfo>(DownloadStringCustom(url));
		}

		public static string DownloadStringCustom(string url)
		{
			if (string.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");

			using (WebClient wc = WebClientHelper.GetNew())
			{
				string response = wc.DownloadString(url);

				// An empty reply counts as failure here, unlike the other download methods, which
				// pass null or empty text through.
				if (string.IsNullOrEmpty(response))
					throw new Exception("Нет данных о новой версии");

				return response;
			}
		}

		/// <summary>
		/// A null or empty url gives null without a request. Network errors are not caught and
		/// surface from the awaited task.
		/// </summary>
		internal static async Task<string> DownloadStringCustomAsync(string url)
		{
			if (string.IsNullOrEmpty(url))
				return null;

			string res = null;

			using (WebClient wc = WebClientHelper.GetNew())
				res = await wc.DownloadStringTaskAsync(url);

			return res;
		}

		public static string DownloadStringCustomV2(string url)
		{
			string response = null;

			if (string.IsNullOrEmpty(url))
				return response;

			int attempt = 0;
			int maxAttempts = 3;

			string error = null;

			// Makes at most three tries. Success clears any earlier error and leaves the loop, so
			// a message box appears only when all three tries fail, showing the last exception's
			// text; the result is then null.
			while (attempt < maxAttempts)
			{
				try
				{
					using (WebClient wc = WebClientHelper.GetNew())
						response = wc.DownloadString(url);

					error = null;
					break;
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
				finally
				{
					attempt++;
				}
			}

			if (!string.IsNullOrEmpty(error))
				EdMessageBox.ShowError(error, "Проверка обновления");

			return response;
		}

		[Obsolete("Use DownloadFileAsJsonCustomAsync")]
		public static string DownloadFileCustom(string url)
		{
			string fileName = null;

			try
			{
				using (WebClient wc = WebClientHelper.GetNew())
				{
					fileName = Path.GetTempFileName();
					wc.DownloadFile(url, fileName);
				}
			}
			catch (Exception ex)
			{
				EdMessageBox.ShowError(ex.Message, "Ошибка");
				fileName = null;
			}

			return fileName;
		}

		public static async Task<string> DownloadFileAsJsonCustomAsync(string url)
		{
			string result = null;

			try
			{
				using (WebClient wc = WebClientHelper.GetNew())
				{
					// GetTempFileName creates an empty file, which is deleted at once so that only
					// its unique name is reused. Adding ".json" gives a new path, e.g.
					// "tmp1A2.tmp" becomes "tmp1A2.tmp.json", where the download is written.
					string tempFile = Path.GetTempFileName();
					File.Delete(tempFile);
					result = tempFile + ".json";
					await wc.DownloadFileTaskAsync(url, result);
				}
			}
			catch (Exception ex)
			{
				EdMessageBox.ShowError(ex.Message, "Ошибка");
				result = null;
			}

			return result;
		}
	}
}
