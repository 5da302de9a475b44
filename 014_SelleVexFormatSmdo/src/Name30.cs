/*
 * Holds a name as one value text plus separate SecName, FirstName and FathersName parts.
 */
using Newtonsoft.Json;

using System;

namespace SelleVex.FormatSmdo
{
    public sealed class Name30
    {
        public Name30()
        {
        }

        /// <summary>
        /// Only Value is filled. Convert.ToString gives an empty string for null and the text form
        /// of any other object.
        /// </summary>
        public Name30(object name)
        {
            Value = Convert.ToString(name);
        }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("secname")]
        public string SecName { get; set; }

        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("fathersname")]
        public string FathersName { get; set; }
    }
}
