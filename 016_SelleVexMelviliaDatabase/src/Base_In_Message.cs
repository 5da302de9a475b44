using System;
using System.Text.RegularExpressions;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Базовый класс входящих сообщений
    /// </summary>
    public abstract class Base_In_Message : BaseAuditableEntity
    {
        /// <summary>
        /// Выполняет обрезку строки на количество символов, указанное в maxLength и помечает ее многоточием.
        /// </summary>
        /// <param name="value">Исходная строка</param>
        /// <param name="maxLength">Максимальная длина строки</param>
        protected void CutString(ref string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return;
            if (maxLength < 4) return;
            if (value.Length <= maxLength) return;

            // Удаляем дубли пробелов                
            var str = Regex.Replace(value, @"\s+", " ");
            if (str.Length > maxLength) str = str.Substring(0, maxLength - 3) + "...";

            value = str;
        }
    }
}
