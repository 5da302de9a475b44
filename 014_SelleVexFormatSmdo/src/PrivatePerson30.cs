using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject, Serializable]
	public sealed class PrivatePerson30
	{
		/// <summary>
		/// инн (входящие данные)
		/// </summary>
		[JsonProperty("inn", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
		public string Inn { get; set; }

		/// <summary>
		/// основной документ (входящие данные)
		/// </summary>
		[JsonProperty("doc_kind", Required = Required.Always)]
		public string DocKind { get; set; }

		/// <summary>
		/// номер основного документа (входящие данные)
		/// </summary>
		[JsonProperty("doc_num", Required = Required.Always)]
		public string DocNum { get; set; }

		/// <summary>
		/// организация, выдавшая основной документ (входящие данные)
		/// </summary>
		[JsonProperty("doc_org", Required = Required.Always)]
		public string DocOrg { get; set; }

		/// <summary>
		/// дата документа (входящие данные)
		/// </summary>
		[JsonProperty("doc_date", Required = Required.Default)]
		public string DocDate { get; set; }

		[JsonProperty("name", Required = Required.Always)]
		public Name30 Name { get; set; }

		/// <summary>
		/// должности и статусы (входящие данные)
		/// </summary>
		[JsonProperty("rank", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
		public List<Rank30> Rank { get; set; }

		/// <summary>
		/// адрес (входящие данные)
		/// </summary>
		[JsonProperty("address", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public OutAddress30 Address { get; set; }

		/// <summary>
		/// быстрые (входящие данные)
		/// </summary>
		[JsonProperty("econtact", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
		public List<Econtact30> Econtact { get; set; }
	}
}
