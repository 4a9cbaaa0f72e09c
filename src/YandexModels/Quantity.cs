/*
 * Item quantity; the Order constructor sets only Count, from an int, and leaves Available and
 * Label null.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class Quantity
    {
        [JsonProperty("count")]
        public string Count { get; set; }
        
        [JsonProperty("available")]
        public string Available { get; set; }
        
        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
