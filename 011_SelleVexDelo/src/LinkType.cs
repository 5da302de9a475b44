namespace SelleVex.Delo
{
    /// <summary>
    /// Вид связанного документа в связке РК (REF_LINK.KIND_LINKED_DOC)
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// Оригинал (значение, которое запросы связок исключают: KIND_LINKED_DOC&lt;&gt;4)
        /// </summary>
        Original = 4
    }
}
