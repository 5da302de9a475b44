namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Тип файла
    /// </summary>
    public class ElementFileType : AbstractElement
    {
        /// <summary>
        /// Расширение
        /// </summary>
        public string Extension { get; internal set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; internal set; }
    }
}
