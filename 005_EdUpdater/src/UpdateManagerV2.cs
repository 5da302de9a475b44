/*
 * Returns a user message when the update server or a local folder offers a newer Major.Minor
 * version than curVersion, and null otherwise. The update.json text is fetched with up to three
 * tries and parsed as a Version, and only Major and Minor are compared. Any download or parse
 * failure results in null.
 */
using GarbeVio;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;

namespace EdUpdater
{
	public static class UpdateManagerV2
	{
		public static async Task<string> GetUpdateVersionAsync(AppForUpdate appForUpdate, Version curVersion, string localPath)
		{
			string url;

			if (string.IsNullOrEmpty(localPath))
				url = $"ftp://update-server.example:2112{appForUpdate.GetUpdateUrl()}/update.json";
			else
			{
				if (!System.IO.Directory.Exists(localPath))
					throw new Exception("Папка локального обновления не существует");

				url = $"{localPath}\\update.json";
			}

			string response = null;

			int attempt = 1;
			int maxAttempts = 3;

			// Only the third failed try shows an error. A successful read leaves the loop early.
			while (attempt <= maxAttempts)
			{
				try
				{
					using (WebClient wc = new WebClient())
					{
						wc.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
						response = await wc.DownloadStringTaskAsync(url);
						break;
					}
				}
				catch (Exception ex)
				{
					if (attempt == maxAttempts)
					{
						EdMessageBox.ShowError(ex.Message, "Проверка обновления");
					}
				}

				attempt++;
			}

			decimal getVerDec = 0.00m;
			Version getVerShort = null;

			try
			{
				// встречаются данные вида "1.064" - такие он не принимает
				if (!string.IsNullOrEmpty(response))
				{
					Version getVersion = JsonConvert.DeserializeObject<Version>(response);
					// Builds a decimal from Major and Minor for display: Major 1 and Minor 64 give
					// 1.64. Minor 5 gives 1.5, which N2 below shows as "1.50".
					getVerDec = decimal.Parse($"{getVersion.Major}.{getVersion.Minor}", CultureInfo.InvariantCulture);
					getVerShort = getVersion;
				}
			}
			catch
			{ }

			string updateCommentForUser = null;

			if (getVerShort != null && (getVerShort.Major > curVersion.Major || (getVerShort.Major == curVersion.Major && getVerShort.Minor > curVersion.Minor)))
				updateCommentForUser = $"Доступно обновление до версии {getVerDec.ToString("N2").Replace(',', '.')}. Закройте приложение и запустите ярлык \"Обновление\" или скачайте файлы для обновления с сайта www.update-server.example.";

			return updateCommentForUser;
		}
	}
}
