/*
 * Returns the text of a resolution reply file and the content of its first signature. The file is
 * requested as refFileType 3 by its own ISN; resolIsn and replyIsn appear only in the not-found
 * message. The contents are written into a new GUID-named temp folder and read as text. The folder
 * is then removed even if reading fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using EdModels;
using System.IO;
using Newtonsoft.Json;
using GarbeVio;

namespace SylaVia
{
	/// <summary>
	/// Провайдер к электронному делу графств.
	/// </summary>
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		public async Task<Tuple<string, string>> GetReplyFileTextAndEdsAsync(int resolIsn, int replyIsn, int fileIsn)
		{
			//формирование запроса
			var query = "{getRefFile(isnRefFile:" + fileIsn.ToString() + ",refFileType:3){description,contents,refFileEds{isnRefFileEds,edsData}}}";

			//выполнение запроса
			dynamic response = await ExecuteDynamicAsync(query);

			// проверка
			if (response.data.getRefFile == null)
			{
				throw new Exception($"Не удалось найти файл (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
			}

			string unzipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string contentFile = await CoreHost.GetFileAsync(unzipPath, response.data.getRefFile.contents, response.data.getRefFile.description, false);
			string contents;
			try
			{
				contents = System.IO.File.ReadAllText(contentFile);
			}
			finally
			{
				if (Directory.Exists(unzipPath))
				{
					Directory.Delete(unzipPath, true);
				}
			}
			string sigContent = null;
			// Only the first signature is converted. With none, the second tuple item is null.
			if (response.data.getRefFile.refFileEds != null && response.data.getRefFile.refFileEds.Count > 0)
			{
				GrafEds eds = await CoreHost.GetEdsByBlobAsync(response.data.getRefFile.refFileEds[0].edsData);
				sigContent = eds.SigContent;
			}
			return new Tuple<string, string>(contents, sigContent);
		}
	}
}
