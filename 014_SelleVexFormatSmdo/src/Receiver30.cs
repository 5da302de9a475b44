using Newtonsoft.Json;
using SelleVex.Parameters;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// получатель
    /// </summary>
	public sealed class Receiver30
	{
        public Receiver30()
        {
        }

        public Receiver30(string receiverCode, string receiverName)
        {
            this.Id = receiverCode;
            this.Name = receiverName;
            this.Organization = new Organization30(receiverName);
        }

        /// <summary>
        /// регистрационный код адресата СМДО
        /// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }

        /// <summary>
        /// полное наименование адресата СМДО
        /// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

        /// <summary>
        /// национальный идентификатор системы отправителя
        /// </summary>
		[JsonProperty("sys_id")]
		public string SystemId { get; set; }

        /// <summary>
		/// наименование системы отправителя
        /// </summary>
		[JsonProperty("system")]
		public string System { get; set; }

        /// <summary>
        /// версия системы отправителя
        /// </summary>
		[JsonProperty("system_details")]
		public string SystemDetails { get; set; }

        /// <summary>
        /// организация получателя
        /// </summary>
        [JsonProperty("organization")]
        public Organization30 Organization { get; set; }
	}
}
