namespace SelleVex.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class ConvertExtensions {
        /// <summary>
        /// Байты строки в UTF-8
        /// </summary>
        public static Byte[] ConvertToByteArray(this String source) {
            return Encoding.UTF8.GetBytes(source);
        }

        public static String ConvertToBase64String(this Byte[] source) {
            return Convert.ToBase64String(source);
        }

        /// <summary>
        /// Код ответа HTTP 2xx
        /// </summary>
        public static Boolean IsSuccess(this HttpStatusCode code) {
            return (Int32)code >= 200 && (Int32)code <= 299;
        }

        /// <summary>
        /// Значение свойства объекта по имени
        /// </summary>
        public static T GetPropVal<T>(this Object source, String propName) {
            return (T)source.GetType().GetProperty(propName).GetValue(source);
        }

        /// <summary>
        /// Имя БД/владельца: латинские буквы, цифры, знак подчеркивания, начинается с буквы
        /// </summary>
        public static Boolean IsAllowForDbOwner(this String source) {
            return source != null && Regex.IsMatch(source, "^[A-Za-z][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// Разбивает последовательность на части не больше size элементов
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, Int32 size) {
            var list = source.ToList();
            for (var i = 0; i < list.Count; i += size)
                yield return list.Skip(i).Take(size);
        }
    }
}
