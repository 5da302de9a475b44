/*
 * Turns an enum value into the short text from its ShortDescriptionAttribute, or into the value's
 * name when it has no such field or attribute.
 */
namespace SelleVex.Extensions {
    using System;
    using System.Linq;
    using System.Reflection;
    using SelleVex.Enumerates;

    public static class EnumExtensions {
        /// <summary>
        /// Краткое описание элемента перечисления (ShortDescriptionAttribute), иначе его имя
        /// </summary>
        public static String GetShortDescription(this Enum value) {
            // Undefined values, such as flag combinations, match no field and fall back to
            // ToString.
            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => Equals(f.GetValue(null), value));

            return field?.GetCustomAttribute<ShortDescriptionAttribute>(false)?.ShortDescription ?? value.ToString();
        }
    }
}
