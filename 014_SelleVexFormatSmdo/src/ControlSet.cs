/*
 * Carries three control-set strings: supplement, version and date. The date is plain text, so it
 * is written to JSON exactly as given, with no parsing or formatting here.
 */
using SelleVex.Enumerates;

using Newtonsoft.Json;

using System;
namespace SelleVex.FormatSmdo
{
    public class ControlSet
    {
        public ControlSet()
        {
        }

        public ControlSet(string supplement, string version, string date)
        {
            Supplement = supplement;
            Version = version;
            Date = date;
        }

        [JsonProperty("supplement")]
        public string Supplement { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }
    }
}
