/*
 * Flag set of document formats in which each member is a distinct bit, so docx | pdf gives 17.
 */
using System;

namespace SELLEVEX.Enums
{
    [Flags]
    public enum ConvertibleFormates
    {
        None = 0,
        docx = 0b_0000_0001, // 1
        odt = 0b_0000_0010,  // 2
        rtf = 0b_0000_0100,  // 4
        txt = 0b_0000_1000,  // 8
        pdf = 0b_0001_0000,  // 16
        xls = 0b_0010_0000   // 32
    }
}
