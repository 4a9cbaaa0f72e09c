/*
 * Checks how the reason code in a failed order's JSON is read into the enum.
 */
using Newtonsoft.Json;
using Xunit;
using ZallaTix.Sdk.Enums;
using ZallaTix.Sdk.Models.YandexModels;

namespace ZallaTix.Sdk.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// A known code maps to itself, while an unrecognised code and an empty string both fall
        /// back to UNKNOWN.
        /// </summary>
        [Theory]
        [InlineData("\"NOT_ENOUGH_FUNDS\"", ReasonCode.NOT_ENOUGH_FUNDS)]
        [InlineData("\"CARD_BLOCKED\"", ReasonCode.UNKNOWN)]
        [InlineData("\"\"", ReasonCode.UNKNOWN)]
        public void ReasonCodeConverter_ReadsUnknownOrEmptyAsUnknown(string json, ReasonCode expected)
        {
            var order = JsonConvert.DeserializeObject<Order>("{\"paymentStatus\":\"FAILED\",\"reasonCode\":" + json + "}");

            Assert.Equal(expected, order.ReasonCode);
        }
    }
}
