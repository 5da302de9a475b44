/*
 * Drives a two-step administrator dialog. CheckConnection proves the server credentials by opening
 * a connection to master, then unlocks the database group g2 and freezes the server group g1. From
 * there, CreateDb validates the fields and hands off to CreateDbInternal, which checks for a
 * clashing database or login over OLE DB, creates the database through the Entity Framework
 * context and adds a login that owns it. createLGButton_Click applies the same validation but only
 * adds the login and owner for an existing database. Every success and Cancel return the dialog to
 * the server step, and the server credentials are re-read from the text boxes on each call.
 */
using System;
using System.Data.Entity;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using GarbeVio;
using SelleVex.MelviliaDatabase;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using SelleVex.Extensions;

namespace SELLEVEX.View
{
    public partial class DbMasterWindow : Window
    {
        #region Конструктор

        public DbMasterWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Методы (private)

        /// <summary>
        /// Requires all three server fields. On success the server fields are frozen, so later
        /// actions use exactly the values that were verified. On failure the database group stays
        /// locked.
        /// </summary>
        private void CheckConnection()
        {
            if (string.IsNullOrEmpty(srvNameTextBox.Text) || string.IsNullOrEmpty(srvUserTextBox.Text) ||
                string.IsNullOrEmpty(srvPassTextBox.Password))
            {
                MessageBox.Show("Заполните необходимые поля.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            IsEnabled = false;
            // Blocks until the dispatcher has processed pending render work, so the disabled
            // window is actually drawn before the blocking database call runs on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate {}));
            // Uses the master catalog so the check does not depend on any application database
            // already existing.
            string connString = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", srvNameTextBox.Text }, { "Initial Catalog", "master" }, { "User ID", srvUserTextBox.Text }, { "Password", srvPassTextBox.Password } }.ConnectionString;
            try
            {
                using (var db = new MelviliaDatabaseContext(null, null, connString))
                {
                    // Only opening the connection is tested; disposing the context at the end of
                    // the using block releases it.
                    db.Database.Connection.Open();
                    g1.IsEnabled = false;
                    g2.IsEnabled = true;
                    MessageBox.Show("Успешное соединение.", "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при проверке подключения:\r\n" + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                g1.IsEnabled = true;
                g2.IsEnabled = false;
            }
            IsEnabled = true;
        }

        /// <summary>
        /// Stops at the first failing rule, each with its own message. The rules are: all four
        /// fields filled, a name of at least three characters ("ab" fails, "abc" passes), a name
        /// accepted by IsAllowForDbOwner, and equal passwords.
        /// </summary>
        private void CreateDb()
        {
            if (string.IsNullOrEmpty(dbNameTextBox.Text) || string.IsNullOrEmpty(ownNameTextBox.Text) ||
                string.IsNullOrEmpty(ownOPassTextBox.Password) || string.IsNullOrEmpty(ownRPassTextBox.Password))
            {
                MessageBox.Show("Все поля обязательны к заполнению.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            if (dbNameTextBox.Text.Length < 3)
            {
                MessageBox.Show("Имя базы данных должно содержать не менее 3-х символов.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            if(!dbNameTextBox.Text.IsAllowForDbOwner())
            {
                MessageBox.Show("Имя базы данных должно содержать только буквы латинского алфавита, цифры, знак подчёркивания и должно начинаться с буквы.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;                
            }

            // The comparison is ordinal, so "Pass" and "pass" count as a mismatch.
            if (!ownOPassTextBox.Password.Equals(ownRPassTextBox.Password, StringComparison.Ordinal))
            {
                MessageBox.Show("Пароли не совпадают.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // Same repaint step as in CheckConnection, so the disabled state shows while
            // CreateDbInternal blocks.
            IsEnabled = false;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));

            try
            {
                CreateDbInternal(dbNameTextBox.Text, ownNameTextBox.Text, ownOPassTextBox.Password);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при создании базы данных:\r\n" + GarbeVio.Exts_General.GetRootMessage(ex), "Информация", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsEnabled = true;
        }

        /// <summary>
        /// Both existence checks finish before anything is created. If the database or the login
        /// already exists, the method stops with a message and nothing on the server is changed.
        /// </summary>
        private void CreateDbInternal(string dbName, string owner, string pass)
        {
            string connString;
            // No Initial Catalog is given, so the system views are addressed with the master
            // prefix explicitly.
            connString = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", srvNameTextBox.Text }, { "User ID", srvUserTextBox.Text }, { "Password", srvPassTextBox.Password }, { "Provider", "SQLOLEDB" } }.ConnectionString;
            using (var connection = new OleDbConnection(connString))
            {
                connection.Open();
                var command = new OleDbCommand("SELECT count(*) FROM master.sys.databases WHERE master.sys.databases.name = ? ", connection);
                // OLE DB binds parameters by position, so the name passed to AddWithValue only
                // labels the single ? placeholder.
                command.Parameters.AddWithValue("?", dbName);
                // count(*) comes back as a boxed int, which the cast unboxes; any nonzero count
                // means the name is already taken.
                int cnt = (int)command.ExecuteScalar();
                connection.Close();
                if (cnt != 0)
                {
                    MessageBox.Show("База данных не будет создана.\r\nБаза данных c таким именем уже существует.", "Информация", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            connString = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", srvNameTextBox.Text }, { "User ID", srvUserTextBox.Text }, { "Password", srvPassTextBox.Password }, { "Provider", "SQLOLEDB" } }.ConnectionString;
            using (var connection = new OleDbConnection(connString))
            {
                connection.Open();
                // Same pattern as the database check, against the server's login list, so an owner
                // name that already exists as a login stops creation.
                var command = new OleDbCommand("SELECT count(*) FROM master.sys.syslogins WHERE master.sys.syslogins.name = ? ", connection);
                command.Parameters.AddWithValue("?", owner);
                int cnt = (int)command.ExecuteScalar();
                connection.Close();
                if (cnt != 0)
                {
                    MessageBox.Show("База данных не будет создана.\r\nИмя входа " + owner + " уже существует.", "Информация", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            string connStringConcreteDB;
            // Points the context at the new database name, so CreateIfNotExists creates that
            // database rather than touching master.
            connStringConcreteDB = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", srvNameTextBox.Text }, { "Initial Catalog", dbName }, { "User ID", srvUserTextBox.Text }, { "Password", srvPassTextBox.Password } }.ConnectionString;
            using (var db = new MelviliaDatabaseContext(null, null, connStringConcreteDB))
            {
                try
                {
                    // Creates the database and its schema from the context's model; this step must
                    // succeed before a login can take it as its default database.
                    db.Database.CreateIfNotExists();

                    // Closing brackets in the login name and quotes in the password are doubled:
                    // owner a]b becomes [a]]b], and password p'q becomes 'p''q'. Password policy
                    // and expiry checks are switched off for the new login.
                    var command = "CREATE LOGIN [" + owner.Replace("]", "]]") + "] WITH PASSWORD ='" + pass.Replace("'", "''") + "', DEFAULT_DATABASE = [" + dbName + "], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF";
                    var command2 = "USE " + dbName + "; EXEC SP_CHANGEDBOWNER '" + owner.Replace("'", "''") + "'";

                    db.Database.ExecuteSqlCommand(command);
                    // Runs after CREATE LOGIN because sp_changedbowner needs the login to exist;
                    // it makes that login the owner of the new database.
                    db.Database.ExecuteSqlCommand(TransactionalBehavior.EnsureTransaction, command2);
                    MessageBox.Show("База успешно создана.", "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Sends the dialog back to the server step, so the next action needs a fresh
                    // connection check.
                    g1.IsEnabled = true;
                    g2.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    // Failures from creating the database or running either command land here. The
                    // groups are left as they are, so the database fields stay editable for
                    // another attempt.
                    MessageBox.Show("Ошибка при создании базы данных:\r\n" + GarbeVio.Exts_General.GetRootMessage(ex), "Информация", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #endregion

        /// <summary>
        /// Keeps the login name equal to the database name while typing; the field can still be
        /// edited afterwards. The null check guards against the handler running while
        /// ownNameTextBox is still unassigned.
        /// </summary>
        private void DbsTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if(null != ownNameTextBox)
                ownNameTextBox.Text = dbNameTextBox.Text;
        }

        private void CheckConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            CheckConnection();
        }

        private void CreateDbButton_Click(object sender, RoutedEventArgs e)
        {
            CreateDb();
        }

        /// <summary>
        /// Returns to the server step without touching the server, leaving the entered database
        /// fields in place.
        /// </summary>
        private void CancelDbButton_Click(object sender, RoutedEventArgs e)
        {
            g1.IsEnabled = true;
            g2.IsEnabled = false;
        }

        /// <summary>
        /// Proceeds only if IsAgree returns true, then applies the same checks as CreateDb. It
        /// makes no existence check and creates no database: it connects with Initial Catalog set
        /// to the named database and runs the same two commands. Any server error, such as a
        /// missing database or an existing login, is shown by the catch block.
        /// </summary>
        private void createLGButton_Click(object sender, RoutedEventArgs e)
        {
            if (!EdMessageBox.IsAgree("Создать имя входа?", "Подтверждение", MessageBoxIcon.Question)) return;
            if (string.IsNullOrEmpty(dbNameTextBox.Text) || string.IsNullOrEmpty(ownNameTextBox.Text) ||
                    string.IsNullOrEmpty(ownOPassTextBox.Password) || string.IsNullOrEmpty(ownRPassTextBox.Password))
            {
                MessageBox.Show("Все поля обязательны к заполнению.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            if (dbNameTextBox.Text.Length < 3)
            {
                MessageBox.Show("Имя базы данных должно содержать не менее 3-х символов.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            if (!dbNameTextBox.Text.IsAllowForDbOwner())
            {
                MessageBox.Show("Имя базы данных должно содержать только буквы латинского алфавита, цифры, знак подчёркивания и должно начинаться с буквы.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            if (!ownOPassTextBox.Password.Equals(ownRPassTextBox.Password, StringComparison.Ordinal))
            {
                MessageBox.Show("Пароли не совпадают.", "Информация", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            string connString;
            connString = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", srvNameTextBox.Text }, { "Initial Catalog", dbNameTextBox.Text }, { "User ID", srvUserTextBox.Text }, { "Password", srvPassTextBox.Password } }.ConnectionString;
            using (var db = new MelviliaDatabaseContext(null, null, connString))
            {
                try
                {
                    // Same escaping as in CreateDbInternal, applied directly to the text box
                    // values.
                    var command = "CREATE LOGIN [" + ownNameTextBox.Text.Replace("]", "]]") + "] WITH PASSWORD ='" + ownOPassTextBox.Password.Replace("'", "''") + "', DEFAULT_DATABASE = [" + dbNameTextBox.Text +
                        "], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF";
                    var command2 = "USE " + dbNameTextBox.Text + "; EXEC SP_CHANGEDBOWNER '" + ownNameTextBox.Text.Replace("'", "''") + "'";

                    db.Database.ExecuteSqlCommand(command);
                    db.Database.ExecuteSqlCommand(TransactionalBehavior.EnsureTransaction, command2);
                    // As after creating a database, success returns the dialog to the server step.
                    MessageBox.Show("Имя входа успешно создано.", "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    g1.IsEnabled = true;
                    g2.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка при создании имени входа:\r\n" + GarbeVio.Exts_General.GetRootMessage(ex), "Информация", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
