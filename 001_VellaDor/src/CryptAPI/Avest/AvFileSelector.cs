/*
 * Asks the user for a data file and then its signature file through two open-file dialogs, and
 * returns both paths as a pair, or null if either step is abandoned.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Выбор файла данных и ЭЦП для проверки
	/// </summary>
	public sealed class AvFileSelector
	{
		public static Tuple<string, string> GetDataAndSig()
		{
			var dlgData = new OpenFileDialog
			{
				Title = "Выбор файла",
				FileName = null,
				Multiselect = false,
				Filter = "Все файлы|*.*"
			};
			string datFilePath;
			// Cancelling, or choosing a path that does not exist, ends the whole selection here,
			// so the signature dialog never opens.
			if (dlgData.ShowDialog() == DialogResult.OK && File.Exists(dlgData.FileName))
			{
				datFilePath = dlgData.FileName;
			}
			else
			{
				return null;
			}
			var dlgSig = new OpenFileDialog()
			{
				Title = "Выбор ЭЦП",
				FileName = null,
				Multiselect = false,
				Filter = "ЭЦП (*.sig, *.p7s)|*.sig;*.p7s"
			};
			string sigFilePath;
			if (dlgSig.ShowDialog() == DialogResult.OK && File.Exists(dlgSig.FileName))
			{
				sigFilePath = dlgSig.FileName;
			}
			else
			{
				return null;
			}
			return new Tuple<string, string>(datFilePath, sigFilePath);
		}
	}
}
