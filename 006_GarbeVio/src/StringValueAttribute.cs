/*
 * Attribute for enum fields that attaches a fixed string, given once to the constructor and read
 * back through Value.
 */
using System;

namespace GarbeVio
{
    /// <summary>
    /// Строковое значение элемента перечисления
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
