// Stand-in for iikoFront's plug-in API (Resto.Front.Api), which no registry serves:
// only the members that the plug-in and its host call here.
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }

        string PaymentSystemName { get; }

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);

        IPaymentType GetPaymentTypeById(Guid paymentTypeId);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentSilently,
            FiscalPaymentTypeGroup fiscalPaymentTypeGroup);

        string TryGetOrderExternalDataByKey(IOrder order, string key);

        IEditSession CreateEditSession();

        void SubmitChanges(ICredentials credentials, IEditSession editSession);

        ICredentials GetCredentials();
    }

    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
    }

    public interface ICredentials
    {
    }

    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    /// What the host hands to its plug-ins.
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static IIntegrationService Integration { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
    }

    public interface IPaymentDataContext
    {
    }

    public enum FiscalPaymentTypeGroup
    {
        Card,
        Cash
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool isRecoverable)
            : base(message)
        {
        }
    }

    /// Thrown by the host when its licence does not allow the action.
    public class LicenseRestrictionException : Exception
    {
    }
}
