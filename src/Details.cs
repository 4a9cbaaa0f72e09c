/*
 * Description plus untyped params, bound to a response envelope's details object.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models
{
    public class Details
    {
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("params")]
        public object Params { get; set; }
    }
}
