using SylaVia;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Параметры подключения.
    /// </summary>
    public abstract class BaseConnectionParams
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// Значения будут получены из файла настроек.
        /// </summary>
        protected BaseConnectionParams()
        {
            UseIniSettings = true;
        }

        /// <summary>
        /// Параметрический конструктор.
        /// </summary>
        protected BaseConnectionParams(string server, string database, string login, string password)
        {
            Server = server;
            Database = database;
            Login = login;
            Password = password;
        }
        /// <summary>
        /// Использовать файл настроек.
        /// </summary>
        public bool UseIniSettings
        {
            get;
        }


        /// <summary>
        /// DataSource
        /// </summary>
        public string Server
        {
            get;
        }

        /// <summary>
        /// InitialCatalog
        /// </summary>
        public string Database
        {
            get;
        }

        /// <summary>
        /// User Id
        /// </summary>
        public string Login
        {
            get;
        }

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get;
        }
    }
}
