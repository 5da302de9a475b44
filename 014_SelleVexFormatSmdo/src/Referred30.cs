using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// Поиск связанных документов
    /// </summary>
	public sealed class Referred30
	{
        /// <summary>
		/// идентификатор внутреннего документа (входящие данные)
		/// </summary>
		[JsonProperty("idnumber")]
		public string IdNumber { get; set; }

		/// <summary>
		/// тип сведения регистрационного журнала (входящие данные)
		/// </summary>
		[JsonProperty("retype")]
		public string Retype { get; set; }

		/// <summary>
		/// рег. номер связанного документа (входящие данные)
		/// </summary>
		[JsonProperty("regNumber")]
		public RegNumber30 RegNumber { get; set; }

		/// <summary>
		/// промежуточный номер (входящие данные)
		/// </summary>
		[JsonProperty("taskNumber")]
		public TaskNumber30 TaskNumber { get; set; }
	}
}
