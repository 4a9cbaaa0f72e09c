/*
 * Per-order plugin data serialized as JSON: the order id, the sale token, and two flags for a
 * notification before adding a payment and for adding it automatically.
 */
using System;
using Newtonsoft.Json;
using Plugin.Sdk.Extensions;

namespace ZallaTix.Sdk.Models
{
    public class YPayData
    {
        [JsonProperty("order_id")]
        public Guid OrderId { get; set; }
        
        /// Текущий токен сканирования.
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }
        
        [JsonProperty("is_show_notification_before_add_payment")]
        public bool IsShowNotificationBeforeAddPayment { get; set; }
        
        [JsonProperty("is_add_payment_automatically")]
        public bool IsAddPaymentAutomatically { get; set; }

        public override string ToString()
        {
            // Passing Formatting.None gives single-line JSON.
            return this.ToJson(Formatting.None);
        }
    }
}
