/*
 * Converts loosely typed values, such as database cells, into typed or nullable results. The
 * methods differ in how they treat DBNull, null and unconvertible input: some return a default or
 * null, while others let the exception reach the caller.
 */
using System;

namespace GarbeVio
{
    public static class EdConvert
    {
        /// <summary> 
        /// Конвертирует объект в тип T. Если не удается, возвращает default
        /// </summary> 
        [Obsolete("Не использовать nullable типы")]
        public static T TryConvertTo<T>(object source)
        {
            // Only InvalidCastException and FormatException are caught, so an OverflowException
            // from ChangeType, for example 300 to byte, propagates.
            try
            {
                if (source == DBNull.Value) return default(T);

                if (source == null) return default(T);

                if (source is T) return (T)source;

                return (T)Convert.ChangeType(source, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
            catch (FormatException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Работает на динамиках. Конвертирует объект в тип T.
        /// </summary>
        public static T TryConvertToUnsafe<T>(dynamic source)
        {
            if (source == null) return default(T);

            if (source is T) return (T)source;

            // There is no DBNull check or exception handling here, so any ChangeType failure
            // reaches the caller.
            dynamic value = Convert.ChangeType(source, typeof(T));

            return (T)value;
        }

        /// <summary> 
        /// Всякое говно которое может быть в db или как-то иначе приведенное к null конвертирует в string. 
        /// Если не выходит, будет throw. 
        /// </summary>
        public static string EmpStrToNull(dynamic source)
        {
            string cs = null;

            if (source != null)
            {
                cs = Convert.ToString(source);
            }

            // Empty or whitespace text becomes null and other text is trimmed, so " 5 " gives "5".
            cs = cs.EmptyToNull();

            return cs;
        }

        public static int? ToInt_N(this object source)
        {
            if (source == DBNull.Value) return null;

            if (source is int) return (int)source;

            // A null source reaches here as an empty string from Convert.ToString and fails
            // parsing, giving null; "12" gives 12, and "1.5" gives null.
            bool success = int.TryParse(Convert.ToString(source), out int i);

            if (success) return i;

            return null;
        }

        public static int ToInt_Z(object source)
        {
            // Every failed conversion collapses to 0, so it cannot be told apart from a parsed
            // zero.
            return ToInt_N(source) ?? 0;
        }

        public static DateTime? ToDateTime_N(object source)
        {
            DateTime? na = null;
            if (source == null) return na;
            if (source == DBNull.Value) return na;

            // A DateTime is kept in na as the fallback, but the parse below still runs on its
            // string form and returns that result when it succeeds.
            if (source is DateTime)
            {
                DateTime f = (DateTime)source;
                na = f;
            }

            try
            {
                bool success = DateTime.TryParse(Convert.ToString(source), out DateTime dt);

                if (success) return dt;
            }
            catch
            {
            }
            return na;
        }
    }
}
