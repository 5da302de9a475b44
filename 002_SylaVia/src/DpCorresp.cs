/*
 * Pairs an organization with its signer's name for use inside this assembly. Setting SignerFIO
 * fills SignerFaml and SignerName the same way DpAuthor does.
 */
using System;

namespace SylaVia
{
    /// <summary>
    /// класс для внутренних механизмов 
    /// Корреспонденты (Подразделения Delopoluch) DelopoluchCorr
    /// </summary>
    public sealed class DpCorresp
    {
        internal DpCorresp() { }

        public Organiz_CL Organiz { get; internal set; }
        private string _SignerFIO;
        public string SignerFIO
        {
            get { return _SignerFIO; }
            internal set {
                _SignerFIO = value;
                // Words after the second are ignored. If the new value has fewer words, the
                // missing part keeps its earlier value.
                var split = _SignerFIO.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 0) { SignerFaml = split[0]; }
                if (split.Length > 1) { SignerName = split[1]; }
            }
        }
        public string SignerFaml { get; internal set; }
        public string SignerName { get; internal set; }
    }
}
