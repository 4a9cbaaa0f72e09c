/*
 * Refund request body naming the branch, the external operation id and the amount; the amount
 * travels as a string, not a number.
 */
using Newtonsoft.Json;

namespace ZallaTix.Sdk.Models
{
    public class RefundRequest
    {
        [JsonProperty("branchId")]
        public string BranchId { get; set; }
        
        [JsonProperty("externalOperationId")]
        public string ExternalOperationId { get; set; }
        
        [JsonProperty("refundAmount")]
        public string RefundAmount { get; set; }
    }
}
