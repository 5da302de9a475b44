/*
 * Replaces the ref dictionary with a new one that maps each value of enum T to its description;
 * enum values that alias the same number make Add throw.
 */
using System;
using System.Collections.Generic;

namespace GarbeVio
{
    public static class EdEnumExtensions
    {
        public static void FillPairs<T>(ref Dictionary<T, string> pairs) where T : Enum
        {
            pairs = new Dictionary<T, string>();

            foreach (Enum value in Enum.GetValues(typeof(T)))
            {
                pairs.Add((T)value, value.GetDescription());
            }
        }
    }
}
