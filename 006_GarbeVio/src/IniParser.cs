/*
 * Reads an INI file line by line into sections of key/value pairs. A line whose trimmed form
 * starts with '[' closes the current section and opens a new one; other non-empty lines go into
 * the current section, or into an unnamed one when no header came first. A section is added to the
 * result only when the next header or the end of the file is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GarbeVio
{
    public static class IniParser
    {
        /// <summary>
        /// парсит https://en.wikipedia.org/wiki/INI_file
        /// </summary>
        public static IniFile Parse(string fileName)
        {
            IniFile iniData = new IniFile();
            string[] lines = File.ReadAllLines(fileName);
            IniSection currSection = null;

            foreach (string line in lines)
            {
                if (!String.IsNullOrEmpty(line))
                {
                    // The caption keeps the whole raw line, brackets and surrounding spaces
                    // included, so "[main]" is stored as "[main]".
                    if (line.Trim().StartsWith("["))
                    {
                        if (currSection != null) iniData.Sections.Add(currSection);
                        currSection = new IniSection(line);
                    }
                    else
                    {
                        if (currSection == null) currSection = new IniSection(string.Empty);
                        // Splits at the first '=' only and trims nothing, so "a=b=c" gives key "a"
                        // and value "b=c"; a line without '=' becomes a key with an empty value,
                        // and comment lines and whitespace-only lines are stored as keys too.
                        string[] claim = line.Split(new[] { '=' }, 2);
                        if (claim.Length == 1)
                        {
                            // A repeated key within a section keeps its first value.
                            if (!currSection.Values.ContainsKey(claim[0])) currSection.Values.Add(claim[0], string.Empty);
                        }
                        else
                        {
                            if (!currSection.Values.ContainsKey(claim[0])) currSection.Values.Add(claim[0], claim[1]);
                        }
                    }
                }
            }
            if (currSection != null) iniData.Sections.Add(currSection);
            return iniData;
        }
    }

    public sealed class IniFile
    {
        internal IniFile()
        {
            Sections = new List<IniSection>();
        }

        /// <summary>
        /// [section]
        /// </summary>
        public List<IniSection> Sections { get; set; }
    }

    public sealed class IniSection
    {
        internal IniSection(string caption)
        {
            Caption = caption;
            Values = new Dictionary<string, string>();
        }

        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// [section]
        /// </summary>
        public string Caption { get; }

        public Dictionary<string, string> Values { get; set; }
    }
}
