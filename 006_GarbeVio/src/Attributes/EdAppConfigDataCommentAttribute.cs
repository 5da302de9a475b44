/*
 * Attribute for properties that holds a text comment for a settings-file parameter, set once by
 * its constructor.
 */
using System;

namespace GarbeVio.Attributes
{
    /// <summary>
    /// Комментарий к параметру файла настроек
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EdAppConfigDataCommentAttribute : Attribute
    {
        public EdAppConfigDataCommentAttribute(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; }
    }
}
