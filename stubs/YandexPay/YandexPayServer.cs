// Stand-in for the Yandex Pay merchant API (quick pay CPQR, order status, refund), which can't be reached from here.
// It keeps guests' wallets and orders in memory and computes every answer from what it is sent.
// Start: YandexPay.exe <url> <api key> <qr token>=<balance>[:<e-mail>] ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace YandexPay
{
    public class YandexPayServer : IDisposable
    {
        private class Wallet
        {
            public decimal Balance;
            public string Email;
        }

        private class YandexOrder
        {
            public string OrderId;
            public decimal Amount;
            public decimal Refunded;
            public string Status;
            public string ReasonCode;
            public Wallet Wallet;
            public readonly List<JObject> Operations = new List<JObject>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly Dictionary<string, Wallet> _wallets = new Dictionary<string, Wallet>();
        private readonly Dictionary<string, YandexOrder> _orders = new Dictionary<string, YandexOrder>();

        public YandexPayServer(string url, string apiKey)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _apiKey = apiKey;
        }

        public static void Main(string[] args)
        {
            var server = new YandexPayServer(args[0], args[1]);
            for (var i = 2; i < args.Length; i++)
            {
                var wallet = args[i].Split(new[] { '=' }, 2);
                var balance = wallet[1].Split(new[] { ':' }, 2);
                server.AddWallet(wallet[0], decimal.Parse(balance[0], CultureInfo.InvariantCulture), balance.Length > 1 ? balance[1] : null);
            }

            server.Start();
            Console.WriteLine("Yandex Pay stand-in listens on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void AddWallet(string token, decimal balance, string email = null)
        {
            lock (_wallets)
            {
                _wallets[token] = new Wallet { Balance = balance, Email = email };
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        Answer(_listener.GetContext());
                    }
                    catch (Exception)
                    {
                        // the listener stopped, or the request was already answered by the listener itself
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            JObject answer;
            try
            {
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (_wallets)
                {
                    answer = context.Request.Headers["Authorization"] != "Api-Key " + _apiKey
                        ? Fail(401, "UNAUTHORIZED", "Invalid Api-Key")
                        : Route(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                            body.Length > 0 ? JObject.Parse(body) : null);
                }
            }
            catch (Exception e)
            {
                answer = Fail(400, "BAD_REQUEST", e.Message);
            }

            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = (int)answer["code"];
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JObject Route(string method, string path, JObject body)
        {
            if (method == "POST" && path == "/api/merchant/v1/orders/quickpay/cpqr")
            {
                return Pay(body);
            }

            var match = Regex.Match(path, "^/api/merchant/(v1/orders/([^/]+)|v2/orders/([^/]+)/refund)$");
            var orderId = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
            if (!match.Success || !_orders.TryGetValue(orderId, out var order))
            {
                return Fail(404, "ORDER_NOT_FOUND", "Not found: " + path);
            }

            if (method == "GET" && match.Groups[2].Success)
            {
                return Success(new JObject { ["order"] = OrderJson(order), ["operations"] = new JArray(order.Operations) });
            }

            return method == "POST" && match.Groups[3].Success ? Refund(order, body) : Fail(405, "METHOD_NOT_ALLOWED", method);
        }

        private JObject Pay(JObject body)
        {
            var orderId = (string)body["orderId"];
            if (!_wallets.TryGetValue((string)body["quickpaySession"] ?? "", out var wallet))
            {
                return Fail(400, "INVALID_BST", "INVALID_BST");
            }

            if (_orders.ContainsKey(orderId))
            {
                return Fail(400, "ORDER_ALREADY_EXISTS", "Quickpay payment already exists");
            }

            var amount = decimal.Parse((string)body["cart"]["total"]["amount"], CultureInfo.InvariantCulture);
            var order = new YandexOrder { OrderId = orderId, Amount = amount, Wallet = wallet, Status = "CAPTURED" };
            // A payment succeeds only when the wallet balance given at startup covers the amount,
            // which is then deducted; Yandex Pay itself charges the guest's own payment method
            // instead.
            if (wallet.Balance >= amount)
            {
                wallet.Balance -= amount;
            }
            else
            {
                order.Status = "FAILED";
                order.ReasonCode = "NOT_ENOUGH_FUNDS";
            }

            _orders[orderId] = order;
            AddOperation(order, "AUTHORIZE", amount, order.ReasonCode == null ? "SUCCESS" : "FAIL", null);
            return Success(new JObject { ["quickpayPaymentStatus"] = order.Status });
        }

        private JObject Refund(YandexOrder order, JObject body)
        {
            var amount = decimal.Parse((string)body["refundAmount"], CultureInfo.InvariantCulture);
            if (order.Status != "CAPTURED" && order.Status != "PARTIALLY_REFUNDED")
            {
                return Fail(400, "ORDER_NOT_REFUNDABLE", "Order is " + order.Status);
            }

            if (amount <= 0 || amount > order.Amount - order.Refunded)
            {
                return Fail(400, "INVALID_AMOUNT", "Refund amount exceeds the rest of the order");
            }

            order.Refunded += amount;
            order.Wallet.Balance += amount;
            order.Status = order.Refunded == order.Amount ? "REFUNDED" : "PARTIALLY_REFUNDED";
            return Success(new JObject
            {
                ["operation"] = AddOperation(order, "REFUND", amount, "SUCCESS", (string)body["externalOperationId"])
            });
        }

        private static JObject AddOperation(YandexOrder order, string type, decimal amount, string status, string externalId)
        {
            var operation = new JObject
            {
                ["operationId"] = Guid.NewGuid(),
                ["operationType"] = type,
                ["orderId"] = order.OrderId,
                ["amount"] = amount.ToString(CultureInfo.InvariantCulture),
                ["status"] = status,
                ["externalOperationId"] = externalId,
                ["created"] = DateTime.UtcNow
            };
            order.Operations.Add(operation);
            return operation;
        }

        private static JObject OrderJson(YandexOrder order)
        {
            return new JObject
            {
                ["orderId"] = order.OrderId,
                ["orderAmount"] = order.Amount.ToString(CultureInfo.InvariantCulture),
                ["currencyCode"] = "RUB",
                ["paymentStatus"] = order.Status,
                ["reasonCode"] = order.ReasonCode,
                ["fiscalContact"] = order.Wallet.Email
            };
        }

        private static JObject Success(JObject data)
        {
            return new JObject { ["status"] = "success", ["code"] = 200, ["data"] = data };
        }

        private static JObject Fail(int code, string reasonCode, string reason)
        {
            return new JObject { ["status"] = "fail", ["code"] = code, ["reasonCode"] = reasonCode, ["reason"] = reason };
        }
    }
}
