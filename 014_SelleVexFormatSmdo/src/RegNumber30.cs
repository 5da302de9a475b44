using System;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// документ с рег. номером
    /// </summary>
    public sealed class RegNumber30
    {
        public RegNumber30()
        {
        }

        public RegNumber30(string regnum, DateTime? docdate)
        {
            this.Value = regnum;
            this.Regdate = docdate.Value.ToString(@"yyyy-MM-dd");
        }

        public RegNumber30(string regNumber, DateTime? regdate, bool isReceipt)
        {
            this.Value = regNumber;
            this.Regdate = regdate?.ToString(@"yyyy-MM-dd");
        }


        /// <summary>
        /// номер
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
		/// дата регистрации. По умолчанию, на основе даты регистрации входящего документа.
		/// </summary>
		[JsonProperty("regdate")]
		public string Regdate { get; set; }
    }
}
