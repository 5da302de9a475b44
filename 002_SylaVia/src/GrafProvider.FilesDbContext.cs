/*
 * Lists a registration card's files from the local database and downloads one file from the Graf
 * server. GetFileListAsync runs a single joined query under a shared lock and returns the rows as
 * RcFileInfo objects. UnloadFileAsync reads the connection settings, initializes web
 * authentication and fetches the file's application data. It then builds download addresses for
 * the body and the metadata and passes them to UnloadFileInternalAsync.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using EdCrypto;
using EdCrypto.DigitalSignature.XadesEpes;
using SylaVia.Comms;
using GarbeVio;
using EdModels;
using Ed_DelopWebClient;
using Ed_DelopWebClient.Core;
using BraroRa.Db;
using BraroRa.Db.Fns;
using DravoLio;
using DravoLio.WindowsDialogs;
using LinqKit;
using Newtonsoft.Json;


namespace SylaVia
{
	/// <summary>
	/// Провайдер для доступа к Графу пользователей.
	/// </summary>
	public sealed partial class GrafProvider: BaseProvider, IDeloProvider
	{
		/// <summary>
		/// Получить список файлов РК.
		/// </summary>
		/// <param name="rcIsn">ISN РК.</param>
		/// <param name="fillSigContent">Заполнить <see cref="RcFileInfo.SigContent"/>.</param>
		/// <returns>Данные о файлах в РК.</returns>
		public async Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent)
		{
			// Shares DbLocker.Locker with other database users, so this query, including ToArray,
			// never runs at the same time as theirs.
			lock (DbLocker.Locker)
			{
				using (DbContext context = CreateDbContext())
				{
					// Inner joins drop any file that lacks an NdoFile row or an
					// NdoRequestGrafFileAttrs row. Ordering by !IsMain puts main files first
					// because false sorts before true, and then sorts by file name.
					return (from fileLink in context.NdoFileLink
							where fileLink.NdoIsn == rcIsn
							join fileInfo in context.NdoFile on
								fileLink.NiIsn equals fileInfo.NiIsn
							join attrs in context.NdoRequestGrafFileAttrs on
								fileLink.NiIsn equals attrs.NiIsn
							select new
							{
								IsMain = (bool)fileLink.IsMain,
								NiIsn = fileInfo.NiIsn,
								VerNum = (int)fileInfo.VerNum,
								NiFilename = fileInfo.NiFilename,
								NiHash = fileInfo.NiHash,
								HashAlgId = fileInfo.HashAlgId,
								DigPos = fileInfo.DigPos,
								Hidden = fileInfo.Hidden,
								LegacySigFormat = attrs.LegacySigFormat
							} into result
							orderby !result.IsMain, result.NiFilename
							select new RcFileInfo
							{
								// StoreFileName is the file ISN as text. ExtFileName keeps the
								// original name but replaces its extension with ExtSign.
								IsMain = result.IsMain,
								FileIsn = result.NiIsn,
								VerNum = result.VerNum,
								FileName = result.NiFilename,
								Hash = result.NiHash,
								HashAlgId = result.HashAlgId,
								StoreFileName = result.NiIsn.ToString(),
								ExtFileName = Path.ChangeExtension(result.NiFilename, ExtSign),
								SigContent = null,
								DigPos = result.DigPos,
								Hidden = result.Hidden,
								LegacySigFormat = result.LegacySigFormat
							}).ToArray();
				}
			}
		}

		/// <summary>
		/// Выгрузить файл.
		/// </summary>
		/// <param name="rcIsn">ISN РК.</param>
		/// <param name="fileIsn">ISN файла.</param>
		/// <param name="targetFolder">Папка.</param>
		/// <param name="addGuidFolder">true - создать подпапку для выгрузки.</param>
		/// <returns>Задача.</returns>
		public async Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder = true)
		{
			DeloRegistryItem item = await GetRegistryItemAsync();
			// Trims trailing slashes so the '/api' paths appended below do not produce a double
			// slash. It is null only when no server address is configured.
			string graphUrl = item.DivServerUri?.TrimEnd('/');
			if (graphUrl == null)
			{
				throw new ApplicationException("Сделайте настройки подключения к Графу");
			}
			// Authentication has to be initialized before the Core call below can reach the
			// server.
			WebAuthLocal.Initialize(item);
			FileApplication fileApp = await GrafConnected.AsyncExecConnected(
				() => new Core().FileApplicationGetData(fileIsn, true)
			);
			string dataSid = fileApp.data.status.result;
			// The body and metadata addresses share file_id but use different data_id values and
			// file_type values.
			string dataUrl = $"{graphUrl}/api/file/download?data_id={dataSid}&file_id={fileIsn}&file_type={FileApplication.Name.rest.div_body}";
			string metaSid = fileApp.metaapp.status.result;
			string metaUrl = $"{graphUrl}/api/file/download?data_id={metaSid}&file_id={fileIsn}&file_type={FileApplication.Name.rest.div_meta}";
			return await UnloadFileInternalAsync(
				rcIsn, fileIsn, fileApp, dataUrl, metaUrl, targetFolder, addGuidFolder
			);
		}
	}
}
