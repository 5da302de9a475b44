/*
 * Checks for and installs a newer build of one application. The constructor resolves the
 * update.json and update.zip locations on the FTP site or in a local folder, downloads and
 * compares the version, and clears backups left by an earlier install. DownloadUpdate depends on
 * that state: it shows a download dialog, unpacks the archive and copies every file over the
 * program folder. Replaced files are kept with a "._" suffix until the next construction deletes
 * them.
 */
using GarbeVio;
using EdModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace EdUpdater
{
	public sealed class UpdateManager
	{
		internal const string CONST_UPDATE_SITE = "ftp://update-server.example:2112";
		internal const string CONST_UPDATE_JSN = "update.json";
		internal const string CONST_UPDATE_ZIP = "update.zip";

		private const string _backupEx = "._";
		private readonly string _updateTxtUrl;
		private readonly string _updateZipUrl;
		private readonly AppForUpdate _appForUpdate;
		private readonly AppVersionInfo _curVersion;
		private NewVersionInfo _newVersion;

		public bool IsUpdateAvail;

		public UpdateManager(AppForUpdate app, Assembly asm, bool useWeb = true, string localPath = null)
		{
            _appForUpdate = app;
            // The update check and backup cleanup run here in the constructor, so creating an
            // instance already touches the network or disk and can throw.
            _curVersion = asm.GetVersion();

			if (useWeb)
			{
				_updateTxtUrl = CONST_UPDATE_SITE + app.GetUpdateUrl() + $"/{CONST_UPDATE_JSN}";
				_updateZipUrl = CONST_UPDATE_SITE + app.GetUpdateUrl() + $"/{CONST_UPDATE_ZIP}";
			}
			else
			{
				if (string.IsNullOrEmpty(localPath))
					throw new Exception("Не указан путь локального обновления");

				if (!Directory.Exists(localPath))
					throw new Exception("Папка локального обновления не существует");

				_updateTxtUrl = $"{localPath}\\{CONST_UPDATE_JSN}";
				_updateZipUrl = $"{localPath}\\{CONST_UPDATE_ZIP}";
			}

			_newVersion = Grabber.GetUpdateInfo(_updateTxtUrl);
			// A null version info counts as no update.
			IsUpdateAvail = _newVersion != null && _newVersion.IsNewerThan(_curVersion);

			DeleteBackup();
		}

		public void InformIfUpdateAvailable(bool showMsg = true)
		{
			if (IsUpdateAvail && showMsg)
				EdMessageBox.ShowInfo($"Доступно обновление до версии {_newVersion}. " +
						 "Закройте приложение и запустите ярлык \"Обновление\" или скачайте файлы для обновления с сайта www.update-server.example", "Информация");
		}

		public bool DownloadUpdate()
		{
			if (!IsUpdateAvail)
				return false;

			string download = PrepareDownloadPath(_newVersion);

			DownloadDialog dd = new DownloadDialog(
				this._appForUpdate,
				_curVersion.ToString(),
				_updateZipUrl,
				download,
				_newVersion);

			if (dd.ShowDialog() == DialogResult.OK && dd.ZipDownloaded)
			{
				string extractDestination = Path.Combine(Path.GetDirectoryName(download), Path.GetFileNameWithoutExtension(download));

				if (Directory.Exists(extractDestination))
					Directory.Delete(extractDestination, true);

				// Code page 866 is used to decode the entry names in the archive.
				ZipFile.ExtractToDirectory(download, extractDestination, Encoding.GetEncoding(866));

				var files = Directory.GetFiles(extractDestination, "*.*", SearchOption.AllDirectories);

				var currentDir = Application.StartupPath;

				var fileList = new Dictionary<string, string>();

				foreach (string sourcefile in files)
				{
					string destFile = sourcefile.Replace(extractDestination, currentDir);
					fileList.Add(sourcefile, destFile);

					// Moving the current file to the "._" name frees the destination. That lets
					// File.Copy below, which does not overwrite, succeed and keeps the old copy
					// until DeleteBackup runs.
					if (File.Exists(destFile))
						File.Move(destFile, $"{destFile}{_backupEx}");
				}

				foreach (var cp in fileList)
				{
					if (File.Exists(cp.Key))
					{
						string path = Path.GetDirectoryName(cp.Value);

						if (!Directory.Exists(path))
							Directory.CreateDirectory(path);

						File.Copy(cp.Key, cp.Value);
					}
				}

				return true;
			}

			return false;
		}

		private string PrepareDownloadPath(NewVersionInfo newVer)
		{
			string dir = Path.Combine(Application.StartupPath, "Update");

			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);

			// The file name takes the new version's string form, so each version gets its own
			// archive.
			return Path.Combine(dir, $"update_{newVer}.zip");
		}

		public static void DeleteBackup()
		{
			foreach (var item in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*._", SearchOption.AllDirectories))
				File.Delete(item);
		}
	}
}
