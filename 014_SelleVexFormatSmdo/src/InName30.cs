/*
 * Person name mapping "value", "secname", "firstname" and "fathersname"; secname is exposed as
 * SecondName.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class InName30
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("secname")]
        public string SecondName { get; set; }
        [JsonProperty("firstname")]
        public string FirstName { get; set; }
        [JsonProperty("fathersname")]
        public string FathersName { get; set; }
    }
}
