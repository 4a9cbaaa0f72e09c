/*
 * Keeps each order's Yandex Pay token and order id as one string in the order's external data,
 * under the processor key. Read parses that string as YPayData JSON, and Save writes
 * data.ToString() back through a new edit session that is submitted at once. Every change
 * therefore rewrites the whole value, and Guid.Empty stands for "no order id".
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;

namespace ZallaTix.Sdk.Services
{
    /// Хранит YPayData в дополнительных данных заказа.
    public class YPayService : IYPayService
    {
        public string GetToken(IOrder order, IOperationService operationService)
        {
            return Read(order, operationService)?.SaleToken;
        }

        public Guid? AddYOrderId(IOrder order, IOperationService operationService)
        {
            // When nothing is stored, a fresh YPayData starts without a token; on every call a new
            // id replaces any earlier one.
            var data = Read(order, operationService) ?? new YPayData();
            data.OrderId = Guid.NewGuid();
            Save(order, data, operationService);
            return data.OrderId;
        }

        public Guid? GetOrderId(IOrder order, IOperationService operationService)
        {
            var orderId = Read(order, operationService)?.OrderId;
            // Missing data and the Guid.Empty written by RemoveYToken both come back as null.
            return orderId == Guid.Empty ? null : orderId;
        }

        public void RemoveYToken(IOrder order, bool removeOrderId, IOperationService operationService)
        {
            var data = Read(order, operationService);
            // When nothing is stored, there is nothing to clear and nothing is written.
            if (data == null)
            {
                return;
            }

            data.SaleToken = null;
            if (removeOrderId)
            {
                data.OrderId = Guid.Empty;
            }

            Save(order, data, operationService);
        }

        private static YPayData Read(IOrder order, IOperationService operationService)
        {
            var json = operationService.TryGetOrderExternalDataByKey(order, YPayPaymentProcessor.Key);
            // A null or empty string means nothing is stored; anything else must parse as
            // YPayData.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<YPayData>(json);
        }

        private static void Save(IOrder order, YPayData data, IOperationService operationService)
        {
            var session = operationService.CreateEditSession();
            session.AddOrderExternalData(YPayPaymentProcessor.Key, data.ToString(), false, order);
            // Submits with the credentials that the same operation service hands out.
            operationService.SubmitChanges(operationService.GetCredentials(), session);
        }
    }
}
