using SylaVia;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Параметры подключения к базе данных ИПО.
    /// </summary>
    public sealed class MelviliaConnectionParams : BaseConnectionParams
    {
        /// <summary>
        /// Конструктор.
        /// По умолчанию будут использованы настройки "личность" и "альтернативная авторизация", задаваемые в файле настроек ИПО.
        /// </summary>
        public MelviliaConnectionParams()
        {

        }

        /// <summary>
        /// Конструктор.
        /// Значения будут установлены вручную.
        /// </summary>
        public MelviliaConnectionParams(string server, string database, string login, string password)
            : base(server, database, login, password)
        {

        }
    }
}
