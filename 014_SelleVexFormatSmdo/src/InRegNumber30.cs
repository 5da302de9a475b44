/*
 * Registration number whose date text is parsed into RegDateTs each time RegDate is set.
 */
namespace SelleVex.FormatSmdo
{
    using System;
    using Newtonsoft.Json;

    public sealed class InRegNumber30
    {
        private string _RegDate;
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("regdate")]
        public string RegDate
        {
            get { return _RegDate; }
            set
            {
                _RegDate = value;
                DateTime regDate;
                if (DateTime.TryParse(_RegDate, out regDate)) RegDateTs = regDate;
            }
        }
        /// <summary>
        /// Stays null until a parsable date arrives. A later unparsable RegDate leaves the previous
        /// value in place.
        /// </summary>
        public DateTime? RegDateTs { get; private set; }
    }
}
