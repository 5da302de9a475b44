using EdModels;

namespace SylaVia
{
    public sealed class DpJournal
    {
        internal DpJournal() { }

        public int Isn { get; internal set; }

        public JournalRecType RecType { get; internal set; }
        /// <summary> На рег.-контр. документ существует электронный образ </summary>
        public bool EDocument { get; internal set; }

        /// <summary> Оригинал/Копия </summary>
        public bool OrigFlag { get; internal set; }

        /// <summary> Печать </summary>
        public bool OwnerFlag { get; internal set; }

        public string Notes { get; internal set; }
    }
}
