namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Абстрактный элемент справочника
    /// </summary>
    public abstract class AbstractElement
    {
        /// <summary>
        /// Идентификатор записи
        /// </summary>
        public string RowId { get; internal set; }

        /// <summary>
        /// Дата создания записи
        /// </summary>
        public string CreateDate { get; internal set; }

    }
}
