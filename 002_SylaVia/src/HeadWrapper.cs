using EApi;
using System;

namespace SylaVia
{
	/// <summary>Обёртка для объекта EApi.Head, содержащего всю необходимую информацию о соединении с базой данных СЭД и рабочей станции Делопроизводства</summary>
	[Obsolete("Use provider")]
	public static class HeadWrapper
	{
		private static EApi.Head _headLink = null;

		private static bool _useOfficeIni;
		private static string _server;
		private static string _owner;
		private static string _user;
		private static string _pass;

		/// <summary>Ссылка на объект EApi.Head</summary>
		public static EApi.Head HeadLink
		{
			get
			{
                if (_headLink == null)
				    throw new NotConnectedException("Не выполнено подключение к БД СЭД.");
				return _headLink;
			}
		}

		/// <summary>Данные о пользователе, работающем в системе</summary>
		public static LoggedUser ActiveUser { get; internal set; }

		/// <summary>Карточка работы активного пользователя</summary>
		public static CardModel ActiveUserMainCard { get; internal set; }

		/// <summary>Версия приложения EDS.exe</summary>
		public static string SystemVersion { get; internal set; }
		internal static string ConnectionStringForWebUser { get; private set; }

		/// <summary>Подключиться к БД СЭД, используя данные Office.ini (Имя пользователя и пароль пустые)</summary>
		/// <param name="useOfficeIni">Использовать данные файла Office.ini сервера приложений</param>
		/// <param name="server">Имя сервера БД</param>
		/// <param name="owner">Наименование экземпляра СЭД</param>
		/// <param name="user">Имя пользователя</param>
		/// <param name="pass">Пароль</param>
		/// <returns>True, если подключение выполнено успешно</returns>
		public static bool Connect(bool useOfficeIni, string server, string owner, string user, string pass)
		{
			_useOfficeIni = useOfficeIni;
			_server = server;
			_owner = owner;
			_user = user;
			_pass = pass;

            var offi = EapiStatiko.Offi;
            if (offi.LoginType == LoginKind.Domain)
            {
                user = null;
                pass = null;
            }

			Disconnect();
			_headLink = new EApi.Head();
			var connected = false;
			if (useOfficeIni)
			{
				connected = _headLink.OpenWithParams(user, pass);
                if (connected)
                    GenerateConnectionStringForWebUser(offi.DBMSType, offi.ServerName, offi.Owner);
			}
			else
			{
				_headLink.LoadSettings(offi.OfficeIniPath);
				connected = _headLink.OpenWithParamsEx(server, owner, user, pass);
                if (connected)
                    GenerateConnectionStringForWebUser(offi.DBMSType, server, owner);
			}
			UpdateSessionInfo(connected);
			return connected;
		}
		/// <summary>Закрыть подключение к серверу БД и освободить все ресурсы</summary>
		public static void Disconnect()
		{
			if (_headLink != null)
			{
				_headLink.Close();
				_headLink = null;
			}
			ActiveUser = null;
			ActiveUserMainCard = null;
			SystemVersion = null;
		}
        internal static void Reconnect()
        {
            Disconnect();
            Connect(_useOfficeIni, _server, _owner, _user, _pass);
        }
		/// <summary>Обновить информацию о пользователе и карточке его работы в системе</summary>
		/// <param name="connected">Флаг, указывающий, что в результате обработки подключение будет выполнено</param>
		public static void UpdateSessionInfo(bool connected)
		{
			ActiveUser = connected ? new LoggedUser(_headLink.UserInfo) : null;
			ActiveUserMainCard = connected ? EosLogic.GetMainCard() : null;
			SystemVersion = connected ? EosLogic.GetSysVersion() : "0.0";
		}

        internal static void GenerateConnectionStringForWebUser(DatabaseKind dk, string dbHost, string dbName)
        {
            if (dk == DatabaseKind.MSSQL)
                ConnectionStringForWebUser = "Data Source=" + dbHost + "; Initial Catalog=" + dbName + "_DB; User Id=" + dbName + "_web_user; Password=web_user; Provider=SqlOleDb";
            else
                ConnectionStringForWebUser = "Provider=OraOLEDB.Oracle;Data Source=" + dbHost + ";User Id=" + dbName + "_web_user;Password=web_user;";
        }
    }
	public sealed class NotConnectedException : Exception
	{
		public NotConnectedException(string message)
            : base(message)
        {

        }
	}
}
