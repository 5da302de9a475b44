/*
 * Maps a flat string array describing a parent document onto parent-reference fields. The
 * parameterless constructor is the one Json.NET uses when deserializing.
 */
using Newtonsoft.Json;

using System;
namespace SelleVex.FormatSmdo
{
    public sealed class DocParent30
    {
        [JsonConstructorAttribute]
        public DocParent30()
        {
        }

        /// <summary>
        /// The array needs at least seven items: 0 delivery_type, 1 parorg_id, 2 and 3 the
        /// registration number and its date, 4 idnumber, 5 lastmsg_id, 6 parmsg_id. A shorter array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public DocParent30(string[] smdoDocParent)
        {
            idnumber = string.IsNullOrEmpty(smdoDocParent[4]) ? null : smdoDocParent[4];
            lastmsg_id = string.IsNullOrEmpty(smdoDocParent[5]) ? null : smdoDocParent[5];
            parmsg_id = string.IsNullOrEmpty(smdoDocParent[6]) ? null : smdoDocParent[6];
            // Unlike the text slots, slot 0 is not checked for empty text. "3" gives 3, a null
            // item gives 0, and empty text throws FormatException.
            delivery_type = Convert.ToInt32(smdoDocParent[0]);
            parorg_id = string.IsNullOrEmpty(smdoDocParent[1]) ? null : smdoDocParent[1];
            // DateTime.Parse reads slot 3 with the current culture and throws on empty text.
            RegNumber30 registrNumber = new RegNumber30(smdoDocParent[2], DateTime.Parse(smdoDocParent[3]));
            RegNumber = registrNumber;
        }

        [JsonProperty("idnumber")]
        public string idnumber { get; set; }

        [JsonProperty("lastmsg_id")]
        public string lastmsg_id { get; set; }

        [JsonProperty("parmsg_id")]
        public string parmsg_id { get; set; }

        [JsonProperty("delivery_type")]
        public int delivery_type { get; set; }

        [JsonProperty("parorg_id")]
        public string parorg_id { get; set; }

        [JsonProperty("regNumber")]
        public RegNumber30 RegNumber { get; set; }
    }
}
