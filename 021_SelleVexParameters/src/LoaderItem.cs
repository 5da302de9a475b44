namespace SelleVex.Parameters
{
    /// <summary>
    /// Класс хранит состояние загрузчика.
    /// </summary>
    public sealed class LoaderItem
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public LoaderItem()
        {
            State = false;
            UserId = -1;
            Host = "NULL";
        }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public LoaderItem(bool state, int userId, string host)
        {
            State = state;
            UserId = userId;
            Host = host;
        }

        /// <summary>
        /// Статус.
        /// </summary>
        public bool State { get; set; }

        /// <summary>
        /// Идентификатор пользователя.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Хост
        /// </summary>
        public string Host { get; set; }
    }
}
