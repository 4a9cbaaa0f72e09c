/*
 * One cart line in which every price and amount is a string, so callers format decimals
 * themselves. The Order constructor writes Total with the invariant culture, so 1234.50m becomes
 * "1234.50", and it leaves every other price null.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class Item
    {
        [JsonProperty("productId")]
        public string ProductId { get; set; }
        
        /// <summary>
        /// Count sits inside a nested Quantity object rather than on the item itself.
        /// </summary>
        [JsonProperty("quantity")]
        public Quantity Quantity { get; set; }
        
        [JsonProperty("type")]
        public string Type { get; set; }
        
        [JsonProperty("skuId")]
        public string SkuId { get; set; }
        
        [JsonProperty("title")]
        public string Title { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("total")]
        public string Total { get; set; }
        
        [JsonProperty("subtotal")]
        public string Subtotal { get; set; }
        
        [JsonProperty("discountedUnitPrice")]
        public string DiscountedUnitPrice { get; set; }
        
        [JsonProperty("unitPrice")]
        public string UnitPrice { get; set; }
        
        /// <summary>
        /// Measurements is a string here, while Cart holds its own measurements as an untyped
        /// object.
        /// </summary>
        [JsonProperty("measurements")]
        public string Measurements { get; set; }
        
        [JsonProperty("receipt")]
        public string Receipt { get; set; }
        
        [JsonProperty("finalPrice")]
        public string FinalPrice { get; set; }
        
        [JsonProperty("pointsAmount")]
        public string PointsAmount { get; set; }
        
        [JsonProperty("features")]
        public string Features { get; set; }
    }
}
