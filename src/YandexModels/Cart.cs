/*
 * Cart as the payment service exchanges it: items, a total, ids, and coupons, discounts and
 * measurements kept as untyped objects. The Order constructor fills only Items and Total, and the
 * rest stay null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class Cart
    {
        [JsonProperty("items")]
        public ICollection<Item> Items { get; set; }
        
        [JsonProperty("total")]
        public Total Total { get; set; }
        
        [JsonProperty("cartId")]
        public string CartId { get; set; }
        
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
        
        [JsonProperty("coupons")]
        public object Coupons { get; set; }

        [JsonProperty("discounts")]
        public object Discounts { get; set; }
        
        [JsonProperty("measurements")]
        public object Measurements { get; set; }
    }
}
