/*
 * Maps AvCmResult codes to description strings, using a dictionary filled once by
 * EdEnumExtensions.FillPairs in the static constructor.
 */
using System.Collections.Generic;
using GarbeVio;

namespace VellaDor
{
    public static class AvCmResultExtensions
    {
        private static readonly Dictionary<AvCmResult, string> _descriptions;

        static AvCmResultExtensions()
        {
            EdEnumExtensions.FillPairs(ref _descriptions);
        }

        /// <summary>
        /// Описание кода завершения; null, если код неизвестен
        /// </summary>
        public static string GetDescriptionV2(this AvCmResult source)
        {
            // A code missing from the dictionary returns null instead of throwing.
            return _descriptions.TryGetValue(source, out var text) ? text : null;
        }
    }
}
