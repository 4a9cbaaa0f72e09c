// Stand-in for the iikoFront host itself: an in-memory front with orders, payment types, the orders' external data,
// the registered payment systems and a configs directory. It has no licence logic of its own.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api
{
    public class InMemoryFront : IOperationService, IIntegrationService
    {
        private readonly string _configsDirectoryPath;
        private readonly Dictionary<Guid, IOrder> _orders = new Dictionary<Guid, IOrder>();
        private readonly Dictionary<Guid, IPaymentType> _paymentTypes = new Dictionary<Guid, IPaymentType>();
        private readonly Dictionary<(Guid, string), string> _externalData = new Dictionary<(Guid, string), string>();
        private readonly Dictionary<string, IPaymentProcessor> _paymentSystems = new Dictionary<string, IPaymentProcessor>();

        /// Creates the front and hands it to the plug-ins through PluginContext.
        public InMemoryFront(string configsDirectoryPath)
        {
            _configsDirectoryPath = configsDirectoryPath;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
        }

        public IReadOnlyDictionary<string, IPaymentProcessor> PaymentSystems => _paymentSystems;

        public IOrder AddOrder()
        {
            var order = new Order { Id = Guid.NewGuid(), Number = _orders.Count + 1 };
            _orders.Add(order.Id, order);
            return order;
        }

        public IPaymentType AddPaymentType(string name)
        {
            var paymentType = new PaymentType { Id = Guid.NewGuid(), Name = name };
            _paymentTypes.Add(paymentType.Id, paymentType);
            return paymentType;
        }

        public IPaymentItem CreatePaymentItem(IPaymentType paymentType)
        {
            return new PaymentItem { Type = paymentType };
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return _orders[orderId];
        }

        public IPaymentType GetPaymentTypeById(Guid paymentTypeId)
        {
            return _paymentTypes[paymentTypeId];
        }

        /// <summary>
        /// canProcessPaymentSilently and fiscalPaymentTypeGroup are ignored in this stub, whereas
        /// iikoFront keeps them with the payment system it registers.
        /// </summary>
        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentSilently,
            FiscalPaymentTypeGroup fiscalPaymentTypeGroup)
        {
            _paymentSystems.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
            return new Registration(() => _paymentSystems.Remove(paymentProcessor.PaymentSystemKey));
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            return _externalData.TryGetValue((order.Id, key), out var value) ? value : null;
        }

        public IEditSession CreateEditSession()
        {
            return new EditSession();
        }

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            foreach (var change in ((EditSession)editSession).Changes)
            {
                _externalData[change.Key] = change.Value;
            }
        }

        public ICredentials GetCredentials()
        {
            return new Credentials();
        }

        public string GetConfigsDirectoryPath()
        {
            return _configsDirectoryPath;
        }

        private class Order : IOrder
        {
            public Guid Id { get; set; }

            public int Number { get; set; }
        }

        private class PaymentType : IPaymentType
        {
            public Guid Id { get; set; }

            public string Name { get; set; }
        }

        private class PaymentItem : IPaymentItem
        {
            public IPaymentType Type { get; set; }
        }

        private class EditSession : IEditSession
        {
            public readonly Dictionary<(Guid, string), string> Changes = new Dictionary<(Guid, string), string>();

            public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order)
            {
                Changes[(order.Id, key)] = value;
            }
        }

        private class Credentials : ICredentials
        {
        }

        private class Registration : IDisposable
        {
            private readonly Action _remove;

            public Registration(Action remove)
            {
                _remove = remove;
            }

            public void Dispose()
            {
                _remove();
            }
        }
    }
}
