/*
 * One payment-side operation, as listed in a status reply or returned by a refund: its id, type,
 * status, amount string and timestamps.
 */
using System;
using Newtonsoft.Json;
using ZallaTix.Sdk.Enums;

namespace ZallaTix.Sdk.Models.YandexModels
{
    public class Operation
    {
        [JsonProperty("operationId")]
        public Guid OperationId { get; set; }

        [JsonProperty("operationType")]
        public OperationType OperationType { get; set; }
        
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        
        [JsonProperty("amount")]
        public string Amount { get; set; }
        
        [JsonProperty("status")]
        public Enums.Status Status { get; set; }
        
        /// <summary>
        /// Reason and Params stay untyped objects, so their shape is not checked when the JSON is
        /// read.
        /// </summary>
        [JsonProperty("reason")]
        public object Reason { get; set; }
        
        [JsonProperty("params")]
        public object Params { get; set; }
        
        [JsonProperty("externalOperationId")]
        public string ExternalOperationId { get; set; }
        
        /// <summary>
        /// Created and Updated are non-nullable, so a missing key leaves DateTime.MinValue, unlike
        /// the nullable timestamps on Order.
        /// </summary>
        [JsonProperty("created")]
        public DateTime Created { get; set; }
        
        [JsonProperty("updated")]
        public DateTime Updated { get; set; }
        
        [JsonProperty("approvalCode")]
        public string ApprovalCode { get; set; }
    }
}
