/*
 * Declares FormatMessageW and LocalFree and wraps them so callers get the system message text as a
 * StringBuilder. The buffer that the system allocates is freed inside the wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VellaDor
{
    /// <summary>
    /// Функции kernel32.dll
    /// </summary>
    internal static class Kernel32_dll
    {
        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int FormatMessageW(FormatMessageFlag dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, out IntPtr lpBuffer, int nSize, IntPtr arguments);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Текст системного сообщения; с флагом ALLOCATE_BUFFER буфер выделяет система, здесь он копируется и освобождается
        /// </summary>
        public static int FormatMessage(FormatMessageFlag dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, out StringBuilder lpBuffer, int nSize, IntPtr arguments)
        {
            // ALLOCATE_BUFFER is always added, so nSize is taken as a minimum size and the text
            // pointer comes back in buff. len is the number of characters written, and it is zero
            // on failure, which gives an empty StringBuilder.
            var len = FormatMessageW(dwFlags | FormatMessageFlag.ALLOCATE_BUFFER, lpSource, dwMessageId, dwLanguageId, out IntPtr buff, nSize, arguments);
            lpBuffer = new StringBuilder(len > 0 ? Marshal.PtrToStringUni(buff, len) : string.Empty);
            if (buff != IntPtr.Zero)
            {
                LocalFree(buff);
            }
            return len;
        }
    }
}
