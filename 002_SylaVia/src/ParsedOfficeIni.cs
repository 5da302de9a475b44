/*
 * Holds what OfficeIniParser.Parse read. The path is fixed at construction, and properties whose
 * key is not in the file keep their defaults: null, false, or the zero enum value.
 */
using System;

namespace SylaVia
{

    public sealed class ParsedOfficeIni
    {
        internal ParsedOfficeIni( string filePath ) {
            OfficeIniPath = filePath;
        }

        public String ServerName { get; internal set; }

        public String Owner { get; internal set; }

        public DatabaseKind DBMSType { get; internal set; }

        public LoginKind LoginType { get; internal set; }

        public bool PredefinedUser { get; internal set; }

        public bool PredefinedPass { get; internal set; }

        public String OfficeIniPath { get; }
    }
}
