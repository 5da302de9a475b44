namespace SelleVex.Parameters
{
    /// <summary>
    /// Элемент прогресса загрузки.
    /// </summary>
    public sealed class DownloadProgressItem
    {
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        public DownloadProgressItem(int max, int pos)
        {
            Max = max;
            Pos = pos;
        }

        /// <summary>
        /// Максимум.
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// Позиция (текущее значение прогресса).
        /// </summary>
        public int Pos { get; set; }
    }
}
