using SylaVia;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Параметры подключения к базе данных sed.
    /// </summary>
    public sealed class SedConnectionParams : BaseConnectionParams
    {
        /// <summary>
        /// Конструктор.
        /// По умолчанию будут использованы настройки "Office.ini" т.е. полная авторизация eDelo включая "личность" и "альтернативный вход".
        /// </summary>
        public SedConnectionParams()
        {
        }

        /// <summary>
        /// Конструктор.
        /// Значения будут установлены вручную.
        /// </summary>
        public SedConnectionParams(bool useOfficeIni, string server, string database, string login, string password, bool isGraf, bool fullCheck)
            : base(server, database, login, password)
        {
            UseOfficeIni = useOfficeIni;
            IsGraf = isGraf;
            FullCheck = fullCheck;
        }

        /// <summary>
        /// Уточняющий признак (ГРАФ).
        /// </summary>
        public bool IsGraf
        {
            get;
        }

        /// <summary>
        /// Использовать файл Office ini.
        /// </summary>
        public bool UseOfficeIni
        {
            get;
        }


        /// <summary>
        /// Полная проверка подключения.
        /// </summary>
        public bool FullCheck
        {
            get;
        }


    }
}
