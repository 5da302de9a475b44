using System;
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
	[JsonObject(MemberSerialization.OptIn), Serializable]
	/// <summary>
	/// подпись
	/// </summary>
	public sealed class Signature30
	{
		/// <summary>
		/// значение бинарной подписи
		/// </summary>
		[JsonProperty("value")]
		public string Value { get; set; }

		/// <summary>
		/// идентификатор ключевой пары
		/// </summary>
		[JsonProperty("keyid")]
		public string KeyId { get; set; }

		/// <summary>
		/// подписант
		/// </summary>
		[JsonProperty("signer")]
		public string Signer { get; set; }

		/// <summary>
		/// дата подписи
		/// </summary>
		[JsonProperty("signtime")]
		public string Signtime { get; set; }

		/// <summary>
		/// тип операции при подписании
		/// </summary>
		[JsonProperty("operation_type")]
		public string OperationType { get; set; }

		/// <summary>
		/// подпись из специфицированного документа, на основе которого сформирована текущая подпись
		/// </summary>
		[JsonProperty("orig_signature")]
		public string OrigSignature { get; set; }
	}

    [JsonObject(MemberSerialization.OptIn, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class SignatureToSend
    {
        public SignatureToSend()
        {
        }

        public SignatureToSend(string data, string keyId, string signer, string signtime, string operationType, string origSignature)
        {
            this.Data = data;
            this.KeyId = keyId;
            this.Signer = signer;
            this.Signtime = signtime;
            this.OperationType = operationType;
            this.OrigSignature = origSignature;
        }

        /// <summary>
		/// значение бинарной подписи
		/// </summary>
		[JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// идентификатор ключевой пары
        /// </summary>
        [JsonProperty("keyId")]
        public string KeyId { get; set; }

        /// <summary>
        /// подписант
        /// </summary>
        [JsonProperty("signer")]
        public string Signer { get; set; }

        /// <summary>
        /// дата подписи
        /// </summary>
        [JsonProperty("signtime")]
        public string Signtime { get; set; }

        /// <summary>
        /// тип операции при подписании
        /// </summary>
        [JsonProperty("operationType")]
        public string OperationType { get; set; }

        /// <summary>
        /// подпись из специфицированного документа, на основе которого сформирована текущая подпись
        /// </summary>
        [JsonProperty("origSignature")]
        public string OrigSignature { get; set; }
    }
}
