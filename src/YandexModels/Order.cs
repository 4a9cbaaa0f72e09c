/*
 * Order as the payment service reports and receives it. The parameterless constructor is used to
 * deserialize status replies, and the second constructor builds an outgoing order with one cart
 * line for the whole sum. ReasonCodeConverter maps reason strings onto the ReasonCode enum, so an
 * unfamiliar code does not fail the read. The processor then branches on that code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZallaTix.Sdk.Enums;
using ZallaTix.Sdk.Extensions;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class Order
    {
        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }
        
        [JsonProperty("cart")]
        public Cart Cart { get; set; }
        
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        
        [JsonProperty("orderAmount")]
        public string OrderAmount { get; set; }
        
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        
        [JsonProperty("paymentMethod")]
        public PaymentMethod PaymentMethod { get; set; }
        
        [JsonProperty("shippingMethod")]
        public object ShippingMethod { get; set; }
        
        [JsonProperty("metadata")]
        public object Metadata { get; set; }

        [JsonProperty("created")]
        public DateTime? Created { get; set; }
        
        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }
        
        /// <summary>
        /// Nullable, so a reply without paymentStatus reads as null; the processor treats only
        /// non-null values as final.
        /// </summary>
        [JsonProperty("paymentStatus")]
        public PaymentStatus? PaymentStatus { get; set; }

        [JsonProperty("reason")]
        public object Reason { get; set; }
        
        [JsonProperty("reasonCode")]
        [JsonConverter(typeof(ReasonCodeConverter))]
        public ReasonCode? ReasonCode { get; set; }
        
        [JsonProperty("paymentUrl")]
        public string PaymentUrl { get; set; }
        
        [JsonProperty("isPrepayment")]
        public bool IsPrepayment { get; set; }
        
        [JsonProperty("fiscalContact")]
        public string FiscalContact { get; set; }
        
        [JsonProperty("splitCode")]
        public string SplitCode { get; set; }
        
        [JsonProperty("coolingPeriodExpiresAt")]
        public object CoolingPeriodExpiresAt { get; set; }
        
        /// <summary>
        /// Token is sent and read under the quickpaySession key.
        /// </summary>
        [JsonProperty("quickpaySession")]
        public string Token { get; set; }

        public Order() {}

        /// <summary>
        /// Builds a one-item cart with ProductId "1", the given quantity count and a fixed title.
        /// Both the item total and the cart total are set to sum with the invariant culture, so
        /// 99.90m becomes "99.90" whatever the register's locale; cultureInfo only picks the
        /// currency code.
        /// </summary>
        public Order(string orderId, decimal sum, int count, string token, CultureInfo cultureInfo = default)
        {
            OrderId = orderId;
            Cart = new Cart
            {
                Items = new List<Item>
                {
                    new Item
                    {
                        Total = sum.ToString(CultureInfo.InvariantCulture),
                        ProductId = "1",
                        Quantity = new Quantity
                        {
                            Count = count.ToString()
                        },
                        Title = "Продажа iiko"
                    }
                },
                Total = new Total
                {
                    Amount = sum.ToString(CultureInfo.InvariantCulture),
                }
            };
            Token = token;
            CurrencyCode = cultureInfo.GetCurrencyCode();
            PaymentStatus = null;
        }
        
        public class ReasonCodeConverter : StringEnumConverter
        {
            /// <summary>
            /// A null token yields null. A string is parsed case-insensitively, so
            /// "not_enough_funds" gives NOT_ENOUGH_FUNDS, while a blank or unrecognised string
            /// gives UNKNOWN instead of throwing. Any other token kind, such as a number, goes to
            /// StringEnumConverter.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                if (reader.TokenType == JsonToken.String)
                {
                    var stringValue = reader.Value?.ToString();
                    if (string.IsNullOrWhiteSpace(stringValue))
                    {
                        return Enums.ReasonCode.UNKNOWN;
                    }

                    // Enum.TryParse also accepts numeric strings, so "3" parses to the value 3
                    // even if no member has that value.
                    if (Enum.TryParse(stringValue, true, out ReasonCode value))
                    {
                        return value;
                    }

                    return Enums.ReasonCode.UNKNOWN;
                }

                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
        }
    }
}
