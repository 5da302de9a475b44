namespace SELLEVEX
{
    /// <summary>Представляет поддержку фильтрации документов.</summary>
    public interface IDocumentFilteringSupport
    {
        /// <summary>Применяет фильтер к документам.</summary>
        void ApplyFilterToDocuments();
    }
}
