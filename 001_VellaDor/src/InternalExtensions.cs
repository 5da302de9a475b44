/*
 * Interop extension helpers: ToDateTime builds a DateTime from SYSTEMTIME fields and drops
 * milliseconds, while ConvertTo copies the unmanaged structure at a pointer into T.
 */
using System;
using System.Runtime.InteropServices;
using VellaDor.CryptAPI.Avest;

namespace VellaDor
{
    static class InternalExtensions
    {
        public static DateTime ToDateTime(this SYSTEMTIME st)
        {
            return new DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond);
        }

        public static T ConvertTo<T>(this IntPtr ptr)
        {
            return (T)Marshal.PtrToStructure(ptr, typeof(T));
        }
    }
}
