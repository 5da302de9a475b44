using System.Threading.Tasks;
using EdWPControls;

namespace SylaVia
{
    /// <summary>
    ///     Интерфейс для провайдера
    /// </summary>
    public interface IGrafClassifRepo
    {
        /// <summary>
        ///     Получить список записей
        /// </summary>
        /// <param name="cso">
        ///     Вспомогательная информация:
        ///     <br />BaseUID - родительский узел
        ///     <br />Deleted - удалённые и(или)не удалённые записи
        ///     <br />ItemType - типа элементов: Leaf, Node, All
        /// </param>
        Task<IClassif[]> GetAsync(ClassifSelectorOptions cso);

        /// <summary>
        ///     Получение списка строк справочника
        /// </summary>
        /// <param name="parentUID">Родительский узел</param>
        /// <param name="cso">
        ///     Вспомогательная информация:
        ///     <br />BaseUID - родительский узел
        ///     <br />Deleted - удалённые и(или)не удалённые записи
        ///     <br />ItemType - типа элементов: Leaf, Node, All
        /// </param>
        System.Threading.Tasks.Task<IClassif[]> GetAsync(string parentUID, ClassifSelectorOptions cso);

        /// <summary>
        ///     Строковый поиск
        /// </summary>
        /// <param name="cso">
        ///     Вспомогательная информация:
        ///     <br />BaseUID - родительский узел
        ///     <br />Deleted - удалённые и(или)не удалённые записи
        ///     <br />ItemType - типа элементов: Leaf, Node, All
        /// </param>
        /// <param name="filter">Строка поиска</param>
        Task<IClassif[]> SearchByStringAsync(ClassifSelectorOptions cso, string filter);
    }

}
