/*
 * Attribute allowed only on fields, enum members included, that stores one non-empty short text;
 * only the constructor sets it.
 */
namespace SelleVex.Enumerates {
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ShortDescriptionAttribute : Attribute {
        public String ShortDescription {
            get;
        }

        public ShortDescriptionAttribute(String shortDescription) {
            // Null and empty text throw ArgumentException, but whitespace-only text passes this
            // check.
            if (String.IsNullOrEmpty(shortDescription))
                throw new ArgumentException("Значение не может быть пустым", "shortDescription");

            ShortDescription = shortDescription;
        }
    }
}
