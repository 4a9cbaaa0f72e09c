using System;
using System.Threading;
using System.Threading.Tasks;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Interfaces
{
    /// Клиент API Yandex Pay; null вместо ответа, когда сервер недоступен.
    public interface IYPayClient
    {
        /// <summary>
        /// Callers must null-check every awaited result, since an unreachable server gives null.
        /// </summary>
        Task<Response<PaymentResponse>> Pay(Guid orderId, decimal sum, string token, CancellationToken ct);

        Task<Response<StatusResponse>> CheckStatus(Guid orderId, CancellationToken ct);

        Task<Response<RefundResponse>> Refund(Guid orderId, decimal sum, CancellationToken ct);
    }
}
