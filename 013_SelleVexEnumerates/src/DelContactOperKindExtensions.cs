/*
 * Maps each DelContactOperKind member to the same text as its Description attribute. The map is a
 * dictionary that the static constructor fills once, so lookups use no reflection.
 */
namespace SelleVex.Enumerates {
    using System;
    using System.Collections.Generic;

    public static class DelContactOperKindExtensions {
        static readonly Dictionary<DelContactOperKind, string> _descriptions;

        static DelContactOperKindExtensions() {
            _descriptions = new Dictionary<DelContactOperKind, string>(3);
            _descriptions.Add(DelContactOperKind.ChangeMember, "изм. предст.");
            _descriptions.Add(DelContactOperKind.DictLogs, "сверка спр.");
            _descriptions.Add(DelContactOperKind.DisconectFromAis, "отключен от АИС МВ");
        }

        /// <summary>
        /// Throws KeyNotFoundException for any value outside the three entries, such as
        /// (DelContactOperKind)5.
        /// </summary>
        public static String GetDescriptionV2(this DelContactOperKind source) {
            return _descriptions[source];
        }
    }
}
