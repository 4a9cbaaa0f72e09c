/*
 * Refund reply payload holding one operation under the operation key.
 */
using Newtonsoft.Json;
using ZallaTix.Sdk.Models.YandexModels;

namespace ZallaTix.Sdk.Models
{
    public class RefundResponse
    {
        [JsonProperty("operation")]
        public Operation Operation { get; set; }
    }
}
