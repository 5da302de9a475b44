/*
 * Holds one author's contact, status and signer details. The constructor and all setters are
 * internal, so only code in this assembly creates and fills instances. Setting SignerFIO also
 * derives SignerFaml and SignerName from it.
 */
using System;

namespace SylaVia
{
    /// <summary>
    /// Авторы (Отправители из Avk) DelopoluchRn
    /// </summary>
    public sealed class DpAuthor
    {
        internal DpAuthor() { }
        public string Email { get; internal set; }
        public string PIN { get; internal set; }
        public DpRegion Region { get; internal set; }
        public string PIndex { get; internal set; }
        public string City { get; internal set; }
        public string Address { get; internal set; }
        public string Phone { get; internal set; }
        private string _SignerFIO;
        public string SignerFIO
        {
            get { return _SignerFIO; }
            internal set { _SignerFIO = value;
                // Splits on spaces and drops empty entries: "A  B C" gives SignerFaml "A" and
                // SignerName "B", and "C" stays only in SignerFIO. A single word sets only
                // SignerFaml. An empty or all-space value leaves both parts as they were before.
                var split = _SignerFIO.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 0) { SignerFaml = split[0]; }
                if (split.Length > 1) { SignerName = split[1]; }
            }
        }
        public string SignerFaml { get; internal set; }
        public string SignerName { get; internal set; }
        public CitizenStatus[] Statuses { get; internal set; }
        public string Note { get; internal set; }
        public string UNP { get; internal set; }
        /// <summary>
        /// для Avk не нужно (категория обращения)
        /// </summary>
        public string Category { get; internal set; }
    }	
}
