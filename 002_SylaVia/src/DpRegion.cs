/*
 * Wraps one region classifier row, converting loosely typed values with EdConvert.TryConvertTo and
 * trimming the strings.
 */
using System;

namespace SylaVia
{
    public sealed class DpRegion
    {
        public DpRegion(dynamic isn, dynamic due, dynamic classifName, dynamic okato)
        {
            ISN = GarbeVio.EdConvert.TryConvertTo<int>(isn);
            // The ?. operator leaves the field null when conversion returns null, instead of
            // calling Trim on null.
            DUE = GarbeVio.EdConvert.TryConvertTo<string>(due)?.Trim();
            ClassifName = GarbeVio.EdConvert.TryConvertTo<string>(classifName)?.Trim();
            OKATO = GarbeVio.EdConvert.TryConvertTo<string>(okato)?.Trim();
        }

        public int ISN { get; }

        public string DUE { get; }

        public string ClassifName { get; }

        public string OKATO { get; }
    }
}
