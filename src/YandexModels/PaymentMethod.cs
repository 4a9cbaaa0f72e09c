/*
 * Payment method as reported in a status reply: the method type plus the card network and the last
 * four digits.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class PaymentMethod
    {
        [JsonProperty("methodType")]
        public string MethodType { get; set; }
        
        [JsonProperty("cardLast4")]
        public string CardLast4 { get; set; }

        [JsonProperty("cardNetwork")]
        public string CardNetwork { get; set; }
    }
}
