/*
 * IComparer that sorts list items by a property reached through a dotted path. Compare reads both
 * values with GetValue, orders them with CompareValues, and flips the sign for descending order.
 * Two values of the same IComparable non-string type use their own CompareTo. Every other pair
 * falls back to a natural string order, in which runs of digits compare by numeric size.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace DravoLio
{
    /// <summary>
    /// Сравнение записей списка по свойству (путь вида "A.B"): числа и даты по значению,
    /// строки без учета регистра, с числами внутри строк по величине ("№ 9" раньше "№ 10"), null в начале
    /// </summary>
    public sealed class BetterComparer : IComparer
    {
        private readonly string _propName;
        private readonly ListSortDirection _direction;

        public BetterComparer(string propName, ListSortDirection direction)
        {
            _propName = propName;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = CompareValues(GetValue(x), GetValue(y));
            return _direction == ListSortDirection.Ascending ? result : -result;
        }

        private object GetValue(object item)
        {
            object value = item;
            foreach (string name in _propName.Split('.'))
            {
                if (value == null) return null;
                // If the runtime type has no property with this name, the result is null, and the
                // item then sorts among the nulls.
                value = value.GetType().GetProperty(name)?.GetValue(value);
            }
            return value;
        }

        private static int CompareValues(object a, object b)
        {
            // Null sorts before any value and two nulls are equal; because Compare negates the
            // result, descending order puts nulls last.
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;

            // Mixed types such as int 5 and long 7 would make CompareTo throw, so they are
            // compared through their text instead.
            if (a is string || b is string || a.GetType() != b.GetType() || !(a is IComparable))
            {
                return CompareNatural(a.ToString(), b.ToString());
            }

            return ((IComparable)a).CompareTo(b);
        }

        private static int CompareNatural(string a, string b)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    // Leading zeros are trimmed, so a longer run of digits is the larger number,
                    // and runs of equal length compare ordinally: "9" against "10" gives lengths 1
                    // < 2, so 9 comes first, and "007" equals "7".
                    int c = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (c != 0) return c;
                }
                else
                {
                    int c = string.Compare(a[i].ToString(), b[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            // When one string runs out first, the one with characters left sorts after it: "A"
            // comes before "A1".
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
