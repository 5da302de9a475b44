using Newtonsoft.Json;
using SelleVex.Parameters;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// отправитель
    /// </summary>
	public sealed class Sender30
    {
        public Sender30()
        {
        }

        /// <param name="senderName">Смена названия отправителя (вставим название из настроек)</param>
        public Sender30(string senderName)
        {
            this.Id = Parameters.SharedSettings.Current.CurrentOrganizationId;
            this.Name = senderName;
            this.SystemId = "00000000-0000-0000-0000-000000000000";
            this.System = @"Система автоматизации делопроизводства и электронного документооборота «Электронное ДЕЛО» с использованием интеграционного программного обеспечения «Электронное ДЕЛО - СМДО»";
            this.SystemDetails = "20";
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
    }
}
