namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Тип документа
    /// </summary>
    public class ElementDocumentKind : AbstractElement
    {
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; internal set; }
    }
}
