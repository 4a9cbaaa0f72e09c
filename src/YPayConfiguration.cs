/*
 * Connection settings bound from snake_case JSON keys; the server, token and order prefix fall
 * back to built-in defaults, and the branch id stays null unless it is supplied.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models
{
    public class YPayConfiguration
    {
        [JsonProperty("server")]
        public string Server { get; set; } = "https://pay.yandex.ru";
        
        [JsonProperty("authorization_token")]
        public string AuthorizationToken { get; set; } = "YOUR_AUTHORIZATION_TOKEN";
        
        [JsonProperty("branch_id")]
        public string BranchId { get; set; }
        
        [JsonProperty("order_mask")]
        public string OrderPrefix { get; set; } = "iiko-integration"; 
    }
}
