/*
 * Reads the ClassifStruct attribute declared on a VocabularyKind enum member and returns its
 * StructKind.
 */
using System.Reflection;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace SylaVia
{
    /// <summary>类型的扩展方法集合</summary>
    public static class ClsExtes
    {
        /// <summary>显式转换为： ClassifStructKind</summary>
        public static ClassifStructKind GetStructKind(this VocabularyKind source) {
            // The enum value's name locates its field, which is where the attribute is declared.
            var field = source.GetType().GetField(source.ToString());
            var attr = field?.GetCustomAttribute<ClassifStruct>(false);
            return attr.StructKind;
        }
    }
}
