/*
 * Dialog that checks the entered server, user and password by logging in through CoreHostV2. It
 * closes with a true result only when that login succeeds.
 */
using SylaVia.GraphQL;
using System.Windows;
using GarbeVio;

namespace SELLEVEX.View.Windows
{
	/// <summary>
	/// Логика взаимодействия для GrafConnectionSettingsDialog.xaml
	/// </summary>
	public partial class GrafConnectionSettingsDialog : Window
	{
		public GrafConnectionSettingsDialog()
		{
			InitializeComponent();
		}

		private async void acceptButton_Click(object sender, RoutedEventArgs e)
		{
			// All three fields must be non-empty before any connection is attempted.
			if (string.IsNullOrEmpty(srvTB.Text) || string.IsNullOrEmpty(usrTB.Text) || string.IsNullOrEmpty(pwdTB.Password))
			{
				EdMessageBox.ShowStop("Заполните все поля", "Стоп");
				return;
			}
			try
			{
				using (var ch = new CoreHostV2(srvTB.Text))
				{
					await ch.LoginAsync(usrTB.Text, pwdTB.Password);
					EdMessageBox.ShowInfo("Проверка подключения успешно завершена, приложение будет закрыто.", "Информация");					
					DialogResult = true;
					Close();
				}
			}
			catch (System.Exception es)
			{
				// Any failure, including a rejected login, is shown, and the dialog stays open for
				// another try.
				EdMessageBox.ShowError(es.GetRootMessage(), "Ошибка");
			}
		}
	}
}
