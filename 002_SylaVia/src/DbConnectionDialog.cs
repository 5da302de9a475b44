/*
 * Builds a connection-settings form in code, with rows for database kind, server, database, user
 * and password loaded from the Variables.q_* fields. The user and password are stored as secure
 * strings and turned into plain text only to fill the text boxes. Clicking OK writes every field
 * back before the dialog closes with OK, while cancelling leaves the fields unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GarbeVio;

namespace SylaVia
{
	/// <summary>
	/// Настройки подключения окна QueryMasterForm: вид СУБД, сервер, база, пользователь и пароль (в Variables.q_*)
	/// </summary>
	public class DbConnectionDialog : Form
	{
		private readonly ComboBox dbKindComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly TextBox servTextBox = new TextBox();
		private readonly TextBox baseTextBox = new TextBox();
		private readonly TextBox userTextBox = new TextBox();
		private readonly TextBox passTextBox = new TextBox { UseSystemPasswordChar = true };

		public DbConnectionDialog()
		{
			Text = "Настройки подключения";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(380, 210);

			dbKindComboBox.Items.AddRange(new object[] { "MS SQL Server", "Oracle" });
			// Any q_dbKind other than 0 selects the second entry, Oracle. OK stores the selected
			// index, so 0 or 1 is written back.
			dbKindComboBox.SelectedIndex = Variables.q_dbKind == 0 ? 0 : 1;
			servTextBox.Text = Variables.q_serv;
			baseTextBox.Text = Variables.q_base;
			userTextBox.Text = Variables.q_user?.ToPlainText();
			passTextBox.Text = Variables.q_pass?.ToPlainText();

			AddRow(0, "СУБД", dbKindComboBox);
			AddRow(1, "Сервер", servTextBox);
			AddRow(2, "База данных", baseTextBox);
			AddRow(3, "Пользователь", userTextBox);
			AddRow(4, "Пароль", passTextBox);

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, 175), Width = 80 };
			var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(290, 175), Width = 80 };
			okButton.Click += okButton_Click;
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void AddRow(int row, string caption, Control control)
		{
			// Each row sits 32 pixels below the previous one, and the label is placed 3 pixels
			// lower than its control. For example, row 2 puts the label at y=77 and the control at
			// y=74.
			Controls.Add(new Label { Text = caption, Location = new Point(10, 13 + row * 32), AutoSize = true });
			control.Location = new Point(120, 10 + row * 32);
			control.Width = 250;
			Controls.Add(control);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			Variables.q_dbKind = dbKindComboBox.SelectedIndex;
			Variables.q_serv = servTextBox.Text;
			Variables.q_base = baseTextBox.Text;
			Variables.q_user = userTextBox.Text.ToSecureString();
			Variables.q_pass = passTextBox.Text.ToSecureString();
		}
	}
}
