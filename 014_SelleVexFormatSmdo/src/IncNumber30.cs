/*
 * Holds an incoming number and its registration date, with the date kept as a yyyy-MM-dd string.
 */
using Newtonsoft.Json;

using System;

namespace SelleVex.FormatSmdo
{
    public sealed class IncNumber30
    {
        public IncNumber30()
        {
        }

        /// <summary>
        /// With no date given, the current local date is used, so the stored date depends on when
        /// and where the object is built.
        /// </summary>
        public IncNumber30(string incNumber)
        {
            Value = incNumber;
            RegDate = DateTime.Now.ToString("yyyy-MM-dd");
        }

        public IncNumber30(string incNumber, DateTime incDate)
        {
            Value = incNumber;
            RegDate = incDate.ToString("yyyy-MM-dd");
        }

        [JsonProperty("regdate")]
        public string RegDate { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
