/*
 * Wraps a WinSCard user-scope context. The constructor establishes the context and reads the
 * reader list once, IsCardInReader queries one reader's state, and Dispose releases the context.
 * Any result other than success raises an exception naming the failed function. The one exception
 * is that having no readers yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VellaDor
{
    /// <summary>
    /// Считыватели смарт-карт (WinSCard): список подключённых и наличие карты
    /// </summary>
    internal sealed class EdSmartTerminal : IDisposable
    {
        private const int SCARD_STATE_UNAWARE = 0x0000;
        private const int SCARD_STATE_PRESENT = 0x0020;

        private nint _context;

        public EdSmartTerminal()
        {
            CheckResult(Winscard_dll.SCardEstablishContext(DwScope.SCARD_SCOPE_USER, 0, 0, out _context), "SCardEstablishContext");
            ConnectedReaders = GetReaders();
        }

        /// <summary>
        /// Имена подключённых считывателей
        /// </summary>
        public List<string> ConnectedReaders { get; }

        public bool IsCardInReader(string readerName)
        {
            // Starting from the unaware state makes the status call report the reader's current
            // state at once, and the zero timeout means it does not wait.
            var states = new[] { new LPSCARD_READERSTATEA { szReader = readerName, dwCurrentState = SCARD_STATE_UNAWARE, rgbAtr = new byte[36] } };
            CheckResult((SCardResult)(uint)Winscard_dll.SCardGetStatusChange(_context, 0, states, states.Length), "SCardGetStatusChange");
            return (states[0].dwEventState & SCARD_STATE_PRESENT) != 0;
        }

        public void ReleaseContext()
        {
            if (_context != 0)
            {
                Winscard_dll.SCardReleaseContext(_context);
                // Zeroing the field makes a second ReleaseContext or Dispose do nothing.
                _context = 0;
            }
        }

        public void Dispose()
        {
            ReleaseContext();
        }

        private List<string> GetReaders()
        {
            uint len = 0;
            // This first call passes a null buffer and only returns the required size of the
            // multi-string in len.
            var res = Winscard_dll.SCardListReaders(_context, null, null, ref len);
            if (res == SCardResult.SCARD_E_NO_READERS_AVAILABLE)
            {
                return new List<string>();
            }
            CheckResult(res, "SCardListReaders");

            var buff = new byte[len];
            CheckResult(Winscard_dll.SCardListReaders(_context, null, buff, ref len), "SCardListReaders");
            // The buffer holds names separated by null characters and ended by a double null.
            // Splitting with RemoveEmptyEntries drops the terminators, so "A\0B\0\0" gives [A, B].
            return Encoding.Default.GetString(buff, 0, (int)len).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static void CheckResult(SCardResult res, string func)
        {
            if (res != SCardResult.SCARD_S_SUCCESS)
            {
                throw new Exception($"{func}: {res}");
            }
        }
    }
}
