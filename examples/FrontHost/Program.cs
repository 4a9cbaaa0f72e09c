// Example host: does iikoFront's part for one order in the in-memory front, with the current directory as configs
// directory. Usage: FrontHost.exe <sum> [refund]
using System;
using System.Globalization;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using ZallaTix.Sdk;
using ZallaTix.Sdk.Processors;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Parses with the invariant culture, so a dot separates decimals, e.g. 12.50; a
            // missing or malformed argument throws before anything else runs.
            var sum = decimal.Parse(args[0], CultureInfo.InvariantCulture);
            // Created first because its constructor fills PluginContext, which YPayPlugin reads to
            // find the configs directory.
            var front = new InMemoryFront(Environment.CurrentDirectory);
            var paymentType = front.AddPaymentType(YPayPaymentProcessor.Key);
            using (new YPayPlugin())
            {
                // Throws KeyNotFoundException unless creating the plugin left a processor under
                // this key.
                var processor = front.PaymentSystems[YPayPaymentProcessor.Key];
                var order = front.AddOrder();
                var transactionId = Guid.NewGuid();
                try
                {
                    // Besides the sum and order, only the payment item, transaction id and front
                    // are passed; every other argument is null.
                    processor.Pay(sum, order, front.CreatePaymentItem(paymentType), transactionId, null, null, front, null, null, null);
                    Console.WriteLine($"Заказ {order.Number} оплачен через {processor.PaymentSystemName}: {sum}");
                    if (args.Length > 1 && args[1] == "refund")
                    {
                        // Reuses the transaction id and the full sum from the payment above.
                        processor.ReturnPayment(sum, order.Id, paymentType.Id, transactionId, null, null, null, null, null);
                        Console.WriteLine($"Оплата заказа {order.Number} возвращена: {sum}");
                    }

                    return 0;
                }
                catch (PaymentActionFailedException e)
                {
                    // Payment failures print their message and exit with 1; any other exception
                    // escapes Main.
                    Console.WriteLine(e.Message);
                    return 1;
                }
            }
        }
    }
}
