namespace SELLEVEX
{
    /// <summary>Представляет поддержку фильтрации записей получателей.</summary>
    public interface IAddresseeFilteringSupport
    {
        /// <summary>Применяет фильтер к записям получателей.</summary>
        void ApplyFilterToAddressees();
    }
}
