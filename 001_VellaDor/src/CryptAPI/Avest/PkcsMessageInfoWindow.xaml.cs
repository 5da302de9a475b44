/*
 * Shows the signatures found in a data file and its signature files. The constructor stores the
 * inputs and parses them at once, and the Loaded handler fills the view model from the result.
 * Click handlers show details for the chosen item's handle, and a refresh button reconnects to the
 * CSP and repeats the parse and fill on a worker thread.
 */
using GarbeVio;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Логика взаимодействия для PkcsMessageInfoWindow.xaml
	/// </summary>
	public partial class PkcsMessageInfoWindow : Window
	{
		private readonly string _datFile;
		private readonly string _customDatFileName;
		private readonly string[] _sigsFiles;
		private readonly AvCmVerifySignFlag _flags;

		private readonly PkcsMessageInfoWindowVM _vm;
		private ParsedMessage[] _pms;

		internal PkcsMessageInfoWindow()
		{
		}

		/// <summary>
		/// Конструктор. Отображение информации о pkcs7-сообщении из файла(ов)
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="datFile"></param>
		/// <param name="customDatFileName">Кастомное имя DAT-файла</param>
		/// <param name="sigsFiles">Файлы подписей</param>
		/// <param name="flags"></param>
		internal PkcsMessageInfoWindow(Window owner, string datFile, string customDatFileName, string[] sigsFiles, AvCmVerifySignFlag flags = AvCmVerifySignFlag.DEFAULT)
		{
			InitializeComponent();
			Owner = owner;
			_datFile = datFile;
			_customDatFileName = customDatFileName;
			_sigsFiles = sigsFiles;
			_flags = flags;
			_vm = (PkcsMessageInfoWindowVM)DataContext;

			// Parsing runs inside the constructor, so if it throws, the window is never created.
			ProcessIncomeData();
		}

		private void ProcessIncomeData()
		{
			// A non-empty custom name wins; otherwise only the file part of the path is shown,
			// e.g. C:\in\a.dat gives a.dat.
			_vm.DatFilename = string.IsNullOrEmpty(_customDatFileName) ? Path.GetFileName(_datFile) : _customDatFileName;
			_pms = PkcsMessageParser.ParseFromFiles(_datFile, _sigsFiles, _flags);
		}

		private DateTime _loadedTs;
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			_vm.Init(_pms);

			// Records when the window appeared, for the two-second click guards below; setting
			// Topmost on and then off brings the window above others without keeping it pinned
			// there.
			_loadedTs = DateTime.Now;
			Topmost = true;
			Topmost = false;
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var itm = sender as ListViewItem;
			if (itm != null && itm.Content is BaseHandler bh)
			{
				UiInformer.ShowInfo(bh.Handle);
			}
		}

		private void SokSerial_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if ((DateTime.Now - _loadedTs).TotalSeconds <= 2) { return; } // Для исключения ненамеренного вызова
			if (_vm.SelectedSign?.SelectedCert != null)
			{
				UiInformer.ShowInfo(_vm.SelectedSign.SelectedCert.Handle);
			}
		}

		private void AcSerial_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if ((DateTime.Now - _loadedTs).TotalSeconds <= 2) { return; } // Для исключения ненамеренного вызова
			if (_vm.SelectedSign?.SelectedCert?.SelectedAC != null)
			{
				UiInformer.ShowInfo(_vm.SelectedSign.SelectedCert.SelectedAC.Handle);
			}
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Escape:
					Close();
					break;
			}
		}

		private async void refreshCerts_Click(object sender, RoutedEventArgs e)
		{
			IsEnabled = false;
			try
			{
				// The work runs off the UI thread while the window is disabled. The connection is
				// reset before the files are parsed again and the view model is refilled, and the
				// finally block re-enables the window even after a failure.
				await Task.Run(() =>
				{
					AvConnector.Reconnect();
					ProcessIncomeData();
					_vm.Init(_pms);
					EdMessageBox.ShowInfo("Сертификаты актуализированы", "Информация");
				});
			}
			catch (Exception ex)
			{
				EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка");
			}
			finally
			{
				IsEnabled = true;
			}
		}
	}
}
