using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject, Serializable]
	public sealed class Validator30
	{
		/// <summary>
		/// аттестационный код (входящие данные)
		/// </summary>
		[JsonProperty("attestation", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
		public string Attestation { get; set; }

		/// <summary>
		/// государственный орган (входящие данные)
		/// </summary>
		[JsonProperty("organizationWithSign", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public OrganizationWithSign30 OrganizationWithSign { get; set; }

		[JsonProperty("privatePersonWithSign", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public PrivatePersonWithSign30 PrivatePersonWithSign { get; set; }

		/// <summary>
		/// Идентификаторы документов, под которым была визирована резолюция, идентификатор ключа (входящие данные)
		/// </summary>
		[JsonProperty("docNumber", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public List<DocNumber30> DocNumber { get; set; }
	}
}
