/*
 * Collects a server address, user name and password, and accepts them only after a login to that
 * server succeeds. The OK handler checks the fields and logs in. The Closing handler reads the
 * shared _denyAccept flag and blocks any close that carries DialogResult true until a login has
 * passed. Cancel closes with false and is not blocked. Callers read Server, User and Password once
 * the dialog is accepted.
 */
namespace SylaVia.UI
{
    using System;
    using System.Windows;
    using SylaVia.GraphQL;
    using GarbeVio;

    public partial class GrafConnectionSettingsDialog : Window
    {
        private bool _denyAccept = false;

        public GrafConnectionSettingsDialog()
        {
            this.InitializeComponent();
        }

        public string Server { get => this.srvTB.Text; }
        public string User { get => this.usrTB.Text; }
        public string Password { get => this.pwdTB.Password; }

        private async void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is raised before any check, so a close with DialogResult true is refused
            // until a successful login clears it.
            this._denyAccept = true;
            if (string.IsNullOrEmpty(this.srvTB.Text) || string.IsNullOrEmpty(this.usrTB.Text) || string.IsNullOrEmpty(this.pwdTB.Password))
            {
                EdMessageBox.ShowStop("Заполните все поля","Стоп");
                return;
            }
            try
            {
                // Disabling the window stops OK from starting a second login while this one is
                // awaited; the finally block turns it back on.
                this.IsEnabled = false;
                using (CoreHostV2 ch = new CoreHostV2(this.srvTB.Text))
                {
                    await ch.LoginAsync(this.usrTB.Text, this.pwdTB.Password);
                    EdMessageBox.ShowInfo("Проверка подключения успешно завершена, приложение будет закрыто.","Информация");
                    this._denyAccept = false; this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception x)
            {
                EdMessageBox.ShowError(x.GetRootMessage(),"Ошибка");
                this._denyAccept = true;
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult == true)
                e.Cancel = this._denyAccept;
        }
    }
}
