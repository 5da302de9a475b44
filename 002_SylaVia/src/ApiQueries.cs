
/*
 * Searches the EApi vocabulary through the shared head link. Each method gets a result set, sets
 * its source to a "Vocabulary" criterion named after the enum value, adds filters, fills it, and
 * throws an EosException on a nonzero error code. GetClassifItems returns every matching item;
 * GetFirst returns the first non-deleted match cast to T, or null.
 */
namespace SylaVia
{
    /// <summary>
    /// Поиск в справочнике EApi
    /// </summary>
    internal static class ApiQueries
    {
        public static dynamic[] GetClassifItems(VocabularyKind vk, ClassifSearcherOptions cso)
        {
            // A null options object means no deletion or base filter is applied.
            cso = cso ?? new ClassifSearcherOptions();
            EApi.ResultSet resultSet = HeadWrapper.HeadLink.GetResultSet();
            resultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
            resultSet.Source.Vocabulary = vk.ToString();
            // When Deleted is null the deletion filter is left unset, so deleted and live items
            // are both returned.
            if (cso.Deleted != null) resultSet.Source.Deleted = cso.Deleted.Value ? "yes" : "no";
            if (!string.IsNullOrEmpty(cso.BaseUID)) resultSet.Source.Base = cso.BaseUID;
            resultSet.Fill();
            if (resultSet != null)
            {
                if (resultSet.ErrCode != 0)
                    throw new EosException(resultSet.ErrCode, resultSet.ErrText);
                // Items are copied into a plain array, so a Count of 0 gives an empty array.
                var items = new dynamic[resultSet.Count];
                for (var i = 0; i < resultSet.Count; i++)
                {
                    items[i] = resultSet[i];
                }
                return items;
            }
            return new dynamic[0];
        }

        /// <summary>
        /// Получить первый подходящий по критерию элемент классификатора 
        /// </summary>
        /// <param name="vk">Словарь</param>
        /// <param name="sk">Вариант поиска</param>
        /// <param name="svv">Выражение поиска в словаре</param>
        /// <param name="val">Значение для выражения поиска</param>
        /// <typeparam name="T">Тип элемента</typeparam>
        /// <returns>Первый подходящий элемент классификатора, либо null, если соответствий не нашлось</returns>
        public static T GetFirst<T>(VocabularyKind vk, SearchKind sk, SearchVocabularyValue svv, string val) where T : class, EApi.IBase
        {
            EApi.ResultSet resultSet = HeadWrapper.HeadLink.GetResultSet();
            resultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
            resultSet.Source.Vocabulary = vk.ToString();
            // The default SearchKind skips the search mode, so svv and val are ignored and the
            // whole vocabulary is matched.
            if (sk != default(SearchKind))
            {
                resultSet.Source.SearchMode = sk.ToString();
                resultSet.Source.SearchValue[svv.ToString()] = val;
            }
            // Deleted items are always excluded here.
            resultSet.Source.Deleted = "No";
            resultSet.Fill();
            if (resultSet != null)
            {
                if (resultSet.ErrCode != 0)
                    throw new EosException(resultSet.ErrCode, resultSet.ErrText);
                // The cast throws InvalidCastException if the first item is not a T.
                if (resultSet.Count > 0) return (T)resultSet[0];
            }
            return null;
        }
    }
}
