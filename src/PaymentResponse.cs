/*
 * Pay call payload carrying only the quickpayPaymentStatus string.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models
{
    public class PaymentResponse
    {
        [JsonProperty("quickpayPaymentStatus")]
        public string QuickPayPaymentStatus { get; set; }
    }
}
