using Newtonsoft.Json;


namespace SelleVex.FormatSmdo
{
    public sealed class OutDocumentAdressate
    {
        public OutDocumentAdressate()
        {
        }

        public OutDocumentAdressate(string idAbonent, string name)
        {
            IdAbonent = idAbonent;
            Name = name;
        }


        /// <summary>
        /// регистрационный код адресата СМДО
        /// </summary>
        [JsonProperty("idAbonent")]
        public string IdAbonent { get; set; }

        /// <summary>
        /// полное наименование адресата СМДО
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
