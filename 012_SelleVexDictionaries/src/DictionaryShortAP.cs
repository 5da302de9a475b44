/*
 * Declares the short-name dictionary singleton, whose element list is always a new empty list.
 */
using System.Collections.Generic;

namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Словарь коротких имен
    /// </summary>
    public sealed class DictionaryShortAP : AbstractDictionary<DictionaryShortAP, ElementShortAP>
    {
        #region Перегрузки
        protected override IEnumerable<ElementShortAP> GetElementList()
        {
            var _List = new List<ElementShortAP>();
            return _List;
        }
        #endregion
    }
}
