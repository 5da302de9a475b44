/*
 * General extension helpers for exceptions, enum descriptions, assembly versions, dictionaries,
 * arrays, booleans and property display names. Each method stands alone, and GetDescription is the
 * one the enum dictionary filler calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace GarbeVio
{
    public static class Exts_General
    {
        public static string GetRootMessage(this Exception ex)
        {
            // Recurses down the InnerException links so the message of the innermost exception is
            // returned; a null exception gives null.
            if (ex?.InnerException != null)
            {
                return GetRootMessage(ex.InnerException);
            }
            return ex?.Message;
        }

        /// <summary>
        /// долго работает при большом кол-ве вызовов. лучше использовать словарь с FillPairs
        /// </summary>
        [Obsolete("Долго работает при большом кол-ве вызовов. Лучше использовать словарь с FillPairs.")]
        public static string GetDescription(this Enum value)
        {

            if (value == null) return null;

            // Looks up the enum field whose name matches ToString(); for combined flag values or
            // undefined numbers no such field exists and the method falls back to ToString().
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());

            DescriptionAttribute attribute = fieldInfo?.GetCustomAttribute<DescriptionAttribute>(false);

            return attribute?.Description != null ? attribute.Description : value != null ? value.ToString() : null;
        }

        /// <summary>
        /// 26.5.7898.37350
        /// </summary>
        public static string GetVersionStr(this Assembly asm, int rank = 2)
        {
            Version ver = asm.GetName().Version;

            switch (rank)
            {
                case 1: return $"{ver.Major}";
                case 2: return $"{ver.Major}.{ver.Minor}";
                case 3: return $"{ver.Major}.{ver.Minor}.{ver.Build}";
                case 4: return $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
                default: throw new ArgumentException("Параметр rank должен быть равен 1, 2, 3 или 4.");
            }
        }

        /// <summary>
        /// AND: AND RAZERBLOCK IS TRUE: True
        /// </summary>
        public static string ToString<T>(this Dictionary<string, T> source, string splitter)
        {
            if (source == null) return null;

            if (source.Count == 0) return string.Empty;

            // Entries appear in dictionary enumeration order as "key: value", so {a:1, b:2} with
            // ", " becomes "a: 1, b: 2".
            var f = source.Select(x => $"{x.Key}: {x.Value}");

            return string.Join(splitter, f);

        }

        /// <summary>
        /// Сравнивает 2 массива по содержимому
        /// </summary>
        /// <exception cref="Exception">ничего интересного</exception>
        public static void IsEqual<T>(this T[] source, T[] comparable) where T : IConvertible
        {
            // Sorts copies of both arrays so element order is ignored, then throws on a length
            // mismatch or on the first unequal pair; returning normally means the contents are
            // equal.
            T[] f = source.OrderBy(x => x).ToArray();
            T[] s = comparable.OrderBy(x => x).ToArray();

            if (f.Length != s.Length) throw new Exception("len fuk");
            for (int i = 0; i < f.Length; i++)
            {
                if (!f[i].Equals(s[i])) throw new Exception($"fuk");
            }
        }

        public static string ToHumanStr(this bool source)
        {
            return source ? "Да" : "Нет";
        }

        public static string GetDisplayName(this PropertyInfo prop)
        {
            if (prop == null)
            {
                return null;
            }

            DisplayNameAttribute att = prop.GetCustomAttribute<DisplayNameAttribute>(false);

            // Falls back to the property name when no DisplayName attribute is declared on the
            // property itself.
            string displayName = att?.DisplayName ?? prop.Name.ToString();

            return displayName;
        }
    }
}
