/*
 * A fixed dialog that shows the current and new version and downloads the update archive to
 * downloadPath. The download starts only once the form is shown. Completion closes the form with
 * OK and sets ZipDownloaded. An error or the Cancel button closes it with Cancel, and closing
 * before completion cancels the transfer.
 */
using GarbeVio;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace EdUpdater
{
	/// <summary>
	/// Загрузка архива обновления в указанный файл с отображением хода загрузки
	/// </summary>
	internal sealed class DownloadDialog : Form
	{
		private readonly string _zipUrl;
		private readonly string _downloadPath;
		private readonly ProgressBar _progress;
		private WebClient _client;

		/// <summary>
		/// Архив загружен полностью
		/// </summary>
		public bool ZipDownloaded { get; private set; }

		public DownloadDialog(AppForUpdate app, string curVersionStr, string zipUrl, string downloadPath, NewVersionInfo newVersion)
		{
			_zipUrl = zipUrl;
			_downloadPath = downloadPath;

			Text = $"Обновление {app}";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new Size(420, 160);

			var info = new Label
			{
				Dock = DockStyle.Fill,
				Text = $"Текущая версия: {curVersionStr}\r\nНовая версия: {newVersion} от {newVersion.ReleaseDate:dd.MM.yyyy}\r\n\r\n{newVersion.Changes}"
			};
			_progress = new ProgressBar { Dock = DockStyle.Bottom };
			var cancel = new Button { Dock = DockStyle.Bottom, Text = "Отмена", DialogResult = DialogResult.Cancel };

			Controls.Add(info);
			Controls.Add(_progress);
			Controls.Add(cancel);
			CancelButton = cancel;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			_client = WebClientHelper.GetNew();
			// Each progress event sets the bar directly from ProgressPercentage, which runs 0 to
			// 100.
			_client.DownloadProgressChanged += (s, a) => _progress.Value = a.ProgressPercentage;
			_client.DownloadFileCompleted += Client_DownloadFileCompleted;
			_client.DownloadFileAsync(new Uri(_zipUrl), _downloadPath);
		}

		private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// A cancelled transfer comes from OnFormClosing, so the form is already closing and
			// nothing is set.
			if (e.Cancelled)
				return;

			if (e.Error != null)
			{
				EdMessageBox.ShowError(e.Error.GetRootMessage(), "Загрузка обновления");
				DialogResult = DialogResult.Cancel;
				return;
			}

			ZipDownloaded = true;
			DialogResult = DialogResult.OK;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// _client is still null if the form closes before OnShown has run.
			if (!ZipDownloaded)
				_client?.CancelAsync();

			base.OnFormClosing(e);
		}
	}
}
