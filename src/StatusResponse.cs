/*
 * Status-check payload: the order with its payment status and reason code, its list of operations,
 * and untyped delivery data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZallaTix.Sdk.Models.YandexModels;

namespace ZallaTix.Sdk.Models
{
    public class StatusResponse
    {
        [JsonProperty("order")]
        public Order Order { get; set; }

        [JsonProperty("operations")]
        public ICollection<Operation> Operations { get; set; }
        
        [JsonProperty("delivery")]
        public object Delivery { get; set; }
    }
}
