/*
 * Runs the payment plug-in's jobs end to end in an in-memory front, against a local payment server
 * with two wallets started for each test. Each test writes a configuration file and creates the
 * plug-in in a using block, so disposing it unregisters its payment system. A guest token is put
 * on an order as external data, and payment or refund then runs through the registered processor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LazyCache;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Xunit;
using YandexPay;
using ZallaTix.Sdk.Events;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;

namespace ZallaTix.Sdk.Tests
{
    /// The plug-in's jobs in the in-memory front, against the Yandex Pay stand-in on 127.0.0.1.
    public class JobTests : IDisposable
    {
        private const string ApiKey = "test-key";
        /// <summary>
        /// Each test instance gets its own temporary folder for configuration files, which Dispose
        /// deletes recursively.
        /// </summary>
        private readonly string _configsDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly string _server;
        private readonly YandexPayServer _yandexPay;
        private readonly InMemoryFront _front;
        private readonly IPaymentType _paymentType;

        public JobTests()
        {
            // Binding to port 0 lets the system choose a free loopback port, and the listener is
            // stopped so the payment server can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _server = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            _yandexPay = new YandexPayServer(_server, ApiKey);
            // Holding 1000, this wallet covers the 250 the tests pay and carries the email the pay
            // test expects in the cache.
            _yandexPay.AddWallet("qr-funded", 1000, "guest@example.com");
            // Holding only 10, this wallet makes a 250 payment fail.
            _yandexPay.AddWallet("qr-empty", 10);
            _yandexPay.Start();
            _front = new InMemoryFront(_configsDirectory);
            _paymentType = _front.AddPaymentType(YPayPaymentProcessor.Key);
        }

        public void Dispose()
        {
            _yandexPay.Dispose();
            Directory.Delete(_configsDirectory, true);
        }

        [Fact]
        public void Start_RegistersPaymentSystem_AndDisposeRemovesIt()
        {
            using (StartPlugin(_server))
            {
                Assert.Equal(YPayPaymentProcessor.Key, _front.PaymentSystems[YPayPaymentProcessor.Key].PaymentSystemName);
            }

            // Leaving the using block disposes the plug-in, which must remove its payment system.
            Assert.Empty(_front.PaymentSystems);
        }

        [Fact]
        public void Pay_WithFundedWallet_KeepsYandexOrderIdAndGuestEmail()
        {
            using (StartPlugin(_server))
            {
                var order = OrderWithToken("qr-funded");

                Pay(order, 250);

                // After a successful payment the order's data must hold a non-empty order id and
                // no sale token.
                var data = JsonConvert.DeserializeObject<YPayData>(_front.TryGetOrderExternalDataByKey(order, YPayPaymentProcessor.Key));
                Assert.NotEqual(Guid.Empty, data.OrderId);
                Assert.Null(data.SaleToken);
                // A new CachingService must see the email stored under the order id, so the
                // plug-in's cache has to be shared between instances.
                Assert.Equal("guest@example.com", new CachingService().Get<string>(order.Id.ToString()));
            }
        }

        [Fact]
        public void Pay_Failures_AreReportedAndPublished()
        {
            var published = new List<(Guid OrderId, string ReasonCode)>();
            // Each failure event is recorded as an order id and reason code pair until the
            // subscription is disposed.
            using (RxZallaTixEvents.QuickPayFailedPaymentEvents.Subscribe(published.Add))
            {
                var poorOrder = OrderWithToken("qr-empty");
                using (StartPlugin(_server))
                {
                    Assert.Contains("Недостаточно средств", Assert.Throws<PaymentActionFailedException>(() => Pay(poorOrder, 250)).Message);
                }

                var offlineOrder = OrderWithToken("qr-funded");
                // No server is started on port 1, so the connection fails and the message must
                // contain 504.
                using (StartPlugin("http://127.0.0.1:1/"))
                {
                    Assert.Contains("504", Assert.Throws<PaymentActionFailedException>(() => Pay(offlineOrder, 250)).Message);
                }

                // Events must arrive in the order the failures happened: the short wallet first,
                // then the unreachable server.
                Assert.Equal(new[] { (poorOrder.Id, "NOT_ENOUGH_FUNDS"), (offlineOrder.Id, "CONNECTION_ERROR") }, published);
            }
        }

        [Fact]
        public void ReturnPayment_RefundsPaidOrder_AndFailsForUnpaidOrder()
        {
            using (StartPlugin(_server))
            {
                var processor = _front.PaymentSystems[YPayPaymentProcessor.Key];
                var paid = OrderWithToken("qr-funded");
                Pay(paid, 250);

                // The refund has no assertion and passes as long as it does not throw.
                processor.ReturnPayment(250, paid.Id, _paymentType.Id, Guid.NewGuid(), null, null, null, null, null);

                var unpaid = _front.AddOrder();
                Assert.Throws<PaymentActionFailedException>(() =>
                    processor.ReturnPayment(250, unpaid.Id, _paymentType.Id, Guid.NewGuid(), null, null, null, null, null));
            }
        }

        private YPayPlugin StartPlugin(string server)
        {
            var configuration = new YPayConfiguration { Server = server, AuthorizationToken = ApiKey };
            // The file is written before the plug-in is created, and each call overwrites the
            // previous server address.
            File.WriteAllText(Path.Combine(_configsDirectory, "YPayConfiguration.json"), JsonConvert.SerializeObject(configuration));
            return new YPayPlugin();
        }

        /// The guest's token is put on the order, as the scan dialog would.
        private IOrder OrderWithToken(string token)
        {
            var order = _front.AddOrder();
            var session = _front.CreateEditSession();
            // The token is stored as the data's string form under the processor key, the entry the
            // pay test reads back as JSON.
            session.AddOrderExternalData(YPayPaymentProcessor.Key, new YPayData { SaleToken = token }.ToString(), false, order);
            _front.SubmitChanges(_front.GetCredentials(), session);
            return order;
        }

        private void Pay(IOrder order, decimal sum)
        {
            // Only the sum, order, payment item, a new Guid and the front are supplied, and the
            // other arguments are null.
            _front.PaymentSystems[YPayPaymentProcessor.Key].Pay(sum, order, _front.CreatePaymentItem(_paymentType),
                Guid.NewGuid(), null, null, _front, null, null, null);
        }
    }
}
