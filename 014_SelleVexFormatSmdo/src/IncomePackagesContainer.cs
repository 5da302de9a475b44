/*
 * One page of a package listing: page number from "number", page size, the count of elements on
 * this page, a hasNext flag, and the packages from "content".
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class IncomePackagesContainer
    {
        [JsonProperty("number")]
        public int Page { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }
        
        [JsonProperty("numberOfElements")]
        public int NumberOfElements { get; set; }

        [JsonProperty("hasNext")]
        public bool HasNext { get; set; }

        [JsonProperty("content")]
        public List<IncomePackage> Packages { get; set; }
    }
}
