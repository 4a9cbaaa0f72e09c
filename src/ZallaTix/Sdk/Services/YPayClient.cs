/*
 * Calls the Yandex Pay merchant HTTP API. Pay, CheckStatus and Refund each build a path from the
 * prefixed order id and hand it to Send. Send posts any body as UTF-8 JSON and deserialises the
 * reply into Response<T> whatever the HTTP status. An HttpRequestException is logged and becomes
 * null, which callers must check, while cancellation, timeouts and JSON errors propagate. Each
 * instance builds one HttpClient carrying the API key and reuses it.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Models.YandexModels;

namespace ZallaTix.Sdk.Services
{
    /// Клиент Yandex Pay merchant API.
    public class YPayClient : IYPayClient
    {
        private readonly YPayConfiguration _configuration;
        private readonly HttpClient _httpClient;

        public YPayClient(YPayConfiguration configuration)
        {
            _configuration = configuration;
            // BaseAddress is combined with the relative paths below by standard Uri rules, so if
            // Server has no trailing slash its last path segment is replaced.
            _httpClient = new HttpClient { BaseAddress = new Uri(configuration.Server) };
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Api-Key " + configuration.AuthorizationToken);
        }

        public Task<Response<PaymentResponse>> Pay(Guid orderId, decimal sum, string token, CancellationToken ct)
        {
            return Send<PaymentResponse>(HttpMethod.Post, "api/merchant/v1/orders/quickpay/cpqr",
                new Order(YOrderId(orderId), sum, 1, token), ct);
        }

        public Task<Response<StatusResponse>> CheckStatus(Guid orderId, CancellationToken ct)
        {
            return Send<StatusResponse>(HttpMethod.Get, $"api/merchant/v1/orders/{YOrderId(orderId)}", null, ct);
        }

        public Task<Response<RefundResponse>> Refund(Guid orderId, decimal sum, CancellationToken ct)
        {
            // Each call gets a new ExternalOperationId, and the amount is sent as an
            // invariant-culture string, e.g. 150.5m becomes "150.5".
            var request = new RefundRequest
            {
                BranchId = _configuration.BranchId,
                ExternalOperationId = Guid.NewGuid().ToString(),
                RefundAmount = sum.ToString(CultureInfo.InvariantCulture)
            };
            return Send<RefundResponse>(HttpMethod.Post, $"api/merchant/v2/orders/{YOrderId(orderId)}/refund", request, ct);
        }

        private string YOrderId(Guid orderId)
        {
            // E.g. the prefix cafe gives "cafe-" followed by the GUID in its 36-character
            // hyphenated form. Pay, CheckStatus and Refund all build the id this way, so the same
            // Guid maps to the same server order.
            return _configuration.OrderPrefix + "-" + orderId;
        }

        private async Task<Response<T>> Send<T>(HttpMethod method, string path, object body, CancellationToken ct)
            where T : class
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }

                try
                {
                    using (var response = await _httpClient.SendAsync(request, ct).ConfigureAwait(false))
                    {
                        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Error replies are parsed just like successes; an empty body gives null,
                        // and text that is not JSON throws.
                        return JsonConvert.DeserializeObject<Response<T>>(json);
                    }
                }
                catch (HttpRequestException e)
                {
                    Log.Warning(e, "Yandex Pay {server} is unreachable", _configuration.Server);
                    return null;
                }
            }
        }
    }
}
