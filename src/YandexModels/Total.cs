/*
 * Cart total whose amount is carried as a string under the JSON key amount.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class Total
    {
        [JsonProperty("amount")]
        public string Amount { get; set; }
    }
}
