/*
 * Reads and changes the Yandex Pay token and order id kept for each order, always through the
 * operation service that the caller passes in.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace ZallaTix.Sdk.Interfaces
{
    /// Данные Yandex Pay, которые хранятся в заказе.
    public interface IYPayService
    {
        string GetToken(IOrder order, IOperationService operationService);

        Guid? AddYOrderId(IOrder order, IOperationService operationService);

        Guid? GetOrderId(IOrder order, IOperationService operationService);

        void RemoveYToken(IOrder order, bool removeOrderId, IOperationService operationService);
    }
}
