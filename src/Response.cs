/*
 * Generic reply envelope with a numeric code, status text, data of type T and reason fields. The
 * processor treats code 200 as success and scans the Reason text.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models
{
    public class Response<T>
        where T : class
    {
        [JsonProperty("code")]
        public int StatusCode { get; set; }
        
        [JsonProperty("status")]
        public string Status { get; set; }
        
        /// <summary>
        /// Null when the key is absent, so callers use null-conditional access on it.
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
        
        [JsonProperty("reasonCode")]
        public string ReasonCode { get; set; }
        
        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("details")]
        public Details Details { get; set; }
    }
}
