/*
 * Payment system for the register's payment flow. Pay gets a scan token (a stored one or a freshly
 * scanned one), submits the payment through IYPayClient, polls the order status until it is
 * captured or confirmed, and then stores the guest's fiscal contact email. ReturnPayment requests
 * a refund for the same payment-side order id and polls until the status is REFUNDED. Both paths
 * turn failures into PaymentActionFailedException, and Pay also publishes a failure event carrying
 * a reason code. The token of _tokenSource is passed to every client call and status poll, and
 * Register adds the processor to the register's payment systems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using ZallaTix.Sdk.Enums;
using ZallaTix.Sdk.Events;
using ZallaTix.Sdk.Exceptions;
using ZallaTix.Sdk.Extensions;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Services;

namespace ZallaTix.Sdk.Processors
{
    [Precreation]
    public class YPayPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Key serves as both PaymentSystemKey and PaymentSystemName.
        /// </summary>
        public const string Key = "YandexQuickPay";

        private readonly ILogger _logger;
        private readonly IYPayClient _yPayClient;
        private readonly IYPayService _yPayService;

        private readonly IYPayViewService _viewService;
        private readonly LazyCache.IAppCache _appCache;
        private readonly TransformerProcessor _transformerProcessor;


        /// <summary>
        /// Its token is the outer cancellation for every client call and status poll; CheckStatus
        /// links it with a one-minute timeout.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// Причины, которые вызывают перезапуск оплаты с новым QRToken.
        private readonly List<string> _reasonPatterns = new List<string>()
        {
            "INVALID_BST", "DPOP_KEY_NOT_FOUND", "Quickpay payment already exists"
        };

        /// Причины, указывающие на то, что недостаточно средств для оплаты.
        private readonly List<string> _insufficientFundsPatterns = new List<string>()
        {
            "insufficient_funds", "NOT_ENOUGH_FUNDS"
        };

        public YPayPaymentProcessor(ILogger logger, IYPayClient client, IYPayViewService yPayViewService,
            LazyCache.IAppCache appCache, TransformerProcessor transformerProcessor, IYPayService yPayService)
        {
            _logger = logger;
            _yPayClient = client;
            _viewService = yPayViewService;
            _transformerProcessor = transformerProcessor;
            _appCache = appCache;
            _yPayService = yPayService;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Runs the whole sale: token, order id, payment with rescans, status poll and email save.
        /// Every exception leaves as PaymentActionFailedException with false as its second
        /// argument, and the finally block removes the stored token whether the payment succeeded
        /// or not.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
#pragma warning disable CS1573
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                _logger.Information("[{paymentProcessor}:{method}] - plugin start payment transaction [order:{order}|type:{payment}|sum:{sum}]",
                    nameof(YPayPaymentProcessor), nameof(Pay), order.Number, paymentItem.Type.Name, sum);
                
                // A token already stored on the order is reused. Only when it is null, empty or
                // whitespace is the cashier shown the scan view, and the scan result is then
                // turned into a token.
                var token = _yPayService.GetToken(order, operationService);
                if (string.IsNullOrWhiteSpace(token))
                {
                    var result = _viewService.ShowScanRequestHandlingView();
                    token = _transformerProcessor.Process(result);
                    
                    _logger.Information("[{paymentProcessor}:{method}] Scan new token", nameof(YPayPaymentProcessor), nameof(Pay));
                }
                
                // AddYOrderId returns a nullable Guid; when it has no value, the register's
                // transactionId becomes the payment-side order id, the same fallback ReturnPayment
                // applies to GetOrderId.
                var yOrderId = _yPayService.AddYOrderId(order, operationService).GetValueOrDefault(transactionId);
                
                // Payment returns true or throws, so the status poll runs only after a reply with
                // code 200.
                if (Payment(yOrderId, sum, token, paymentItem.Type.Name, _tokenSource.Token))
                {
                    // CheckStatus returns true once the order reaches CAPTURED or CONFIRMED and
                    // throws otherwise; it hands back the order's fiscal contact as guestEmail.
                    if (CheckStatus(yOrderId, paymentItem.Type.Name, out var guestEmail, _tokenSource.Token,
                            new []{ PaymentStatus.CAPTURED, PaymentStatus.CONFIRMED }))
                    {
                        try
                        {
                            // If saving the email fails, only a warning is logged and the payment
                            // still completes.
                            order.SaveGuestEmail(guestEmail, _appCache);
                        }
                        catch (Exception e)
                        {
                            _logger.Warning(e, "Не удалось сохранить Email гостя яндекс, при фискализации будет использован стандартный");
                        }
                    }
                    
                }
                else
                {
                    throw new YandexQuickPaymentException("PAYMENT_FAILED", "Ошибка при оплате " + paymentItem.Type.Name);
                }
            }
            catch (CancellationOperationException e)
            {
                // User cancellation is logged through WithoutSentry at information level and
                // reported as INVALID_PAYMENT_TOKEN.
                _logger.WithoutSentry().Information(e, "User cancellation pay process {name}", paymentItem.Type.Name);
                RxZallaTixEvents.Publish(RxZallaTixEvents.QuickPayFailedPaymentEvents, order.Id, "INVALID_PAYMENT_TOKEN");
                throw new PaymentActionFailedException(e.Message, false);
            }
            catch (YandexQuickPaymentException e)
            {
                // The exception's own reason code, such as NOT_ENOUGH_FUNDS or CONNECTION_ERROR,
                // goes into the failure event.
                RxZallaTixEvents.Publish(RxZallaTixEvents.QuickPayFailedPaymentEvents, order.Id, e.FailedReasonCode);
                throw new PaymentActionFailedException(e.Message, false);
            }
            catch (Exception e)
            {
                // Anything unexpected is published as UNKNOWN and shown with a generic message
                // instead of the original text.
                _logger.WithoutSentry().Error(e, "Processed payment {0} is failed", paymentItem.Type.Name);
                RxZallaTixEvents.Publish(RxZallaTixEvents.QuickPayFailedPaymentEvents, order.Id, "UNKNOWN");
                throw new PaymentActionFailedException("Ошибка при оплате " + paymentItem.Type.Name, false);
            }
            finally
            {
                // Runs on every exit, including success, and uses PluginContext.Operations rather
                // than the operationService argument.
                _yPayService.RemoveYToken(order, false, PluginContext.Operations);
            }
        }

        /// <summary>
        /// Sends the pay request at most maxRetryCount times. A reply whose Reason contains any
        /// _reasonPatterns entry, matched as a case-insensitive substring, makes the cashier rescan
        /// and retries with the new token. This check comes before the status code check, so it
        /// wins even on non-200 replies. A null reply throws CONNECTION_ERROR, any other non-200
        /// code throws with the reply's ReasonCode, and 200 returns true. If the reasons match on
        /// all five attempts, the loop ends and PAYMENT_RETRY_LIMIT_EXCEEDED is thrown.
        /// </summary>
        private bool Payment(Guid yOrderId, decimal sum, string token, string paymentName, CancellationToken ct = default)
        {
            const int maxRetryCount = 5;
            var isRetry = true;
            var retryCount = 0;
            
            Response<PaymentResponse> payment = null;
            
            while (isRetry && retryCount < maxRetryCount)
            {
                isRetry = false;
                // retryCount counts attempts, not retries: with maxRetryCount 5 the pay call runs
                // at most five times.
                retryCount++;

                // Blocks on the async client call; ConfigureAwait(false) keeps the completion from
                // needing the caller's synchronization context while this thread waits.
                payment = _yPayClient.Pay(yOrderId, sum, token, ct)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
                
                if (payment == null)
                {
                    throw new YandexQuickPaymentException("CONNECTION_ERROR", "Ошибка \"504\". Нет связи с ZallaTix\r\nПроверьте интернет-соединение");
                }

                // A Reason such as "Quickpay payment already exists for order" matches regardless
                // of case. A null Reason makes the lifted comparison false, so nothing matches.
                if (_reasonPatterns.Any(p => payment?.Reason?.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    var result = _viewService.ShowScanRequestHandlingView();
                    token = _transformerProcessor.Process(result);
                    isRetry = true;
                    continue;
                }

                if (payment.StatusCode != 200)
                {
                    throw new YandexQuickPaymentException(payment.ReasonCode, "Ошибка при оплате " + paymentName);
                }

                return true;
            }
            
            throw new YandexQuickPaymentException("PAYMENT_RETRY_LIMIT_EXCEEDED", $"Ошибка при оплате {paymentName} после {maxRetryCount} попыток");
        }
        
        /// <summary>
        /// Polls the order status once a second under a linked token that trips on the caller's
        /// cancellation or after one minute. Success is a non-null PaymentStatus found in statuses.
        /// Any non-null ReasonCode ends polling with an exception, and NOT_ENOUGH_FUNDS gets its
        /// own message. A null reply throws CONNECTION_ERROR. Any OperationCanceledException inside
        /// the try, including the one thrown after the loop, is reported as
        /// PAYMENT_RETRY_LIMIT_EXCEEDED. guestEmail is set only on success, because every other
        /// path throws.
        /// </summary>
        private bool CheckStatus(Guid yOrderId, string paymentName, out string guestEmail, CancellationToken ct = default, params PaymentStatus[] statuses)
        {
            Response<StatusResponse> responseStatus;
            
            using (var paymentCancelTimeout = new CancellationTokenSource(1.Minutes()))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, paymentCancelTimeout.Token))
            {
                try
                {
                    do
                    {
                        responseStatus = _yPayClient.CheckStatus(yOrderId, linkedCts.Token).ConfigureAwait(false).GetAwaiter().GetResult();
                        if (responseStatus == null)
                        {
                            throw new YandexQuickPaymentException("CONNECTION_ERROR", "Ошибка \"504\". Нет связи с ZallaTix\r\nПроверьте интернет-соединение");
                        }

                        // Status is checked before ReasonCode, so a reply that carries both a
                        // wanted status and a reason code counts as success.
                        if (responseStatus.Data?.Order?.PaymentStatus != null && statuses.Contains(responseStatus.Data.Order.PaymentStatus.Value))
                        {
                            guestEmail = responseStatus.Data?.Order?.FiscalContact;
                            return true;
                        }

                        if (responseStatus.Data?.Order?.ReasonCode != null)
                        {
                            if (responseStatus.Data.Order.ReasonCode == ReasonCode.NOT_ENOUGH_FUNDS)
                            {
                                throw new YandexQuickPaymentException(
                                    responseStatus.Data.Order.ReasonCode.ToString(),
                                    "Недостаточно средств у покупателя\r\n(на выбранном методе оплаты в аккаунте ZallaTix)");
                            }
                            
                            throw new YandexQuickPaymentException(
                                responseStatus.Data.Order.ReasonCode.ToString(),
                                "Ошибка при оплате " + paymentName);
                        }

                        // The sleep ignores the token, so the timeout is noticed only at the loop
                        // check; a minute that expires mid-sleep ends polling up to a second
                        // later.
                        Thread.Sleep(1.Seconds());
                    } while (!linkedCts.IsCancellationRequested);

                    // The catch below turns this into PAYMENT_RETRY_LIMIT_EXCEEDED; a
                    // YandexQuickPaymentException thrown inside the loop passes through unchanged.
                    throw new OperationCanceledException();
                }
                catch (OperationCanceledException)
                {
                    throw new YandexQuickPaymentException("PAYMENT_RETRY_LIMIT_EXCEEDED", "Ошибка при оплате " + paymentName);
                }
            }
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
#pragma warning disable CS1573
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager, IPaymentDataContext context)
        {
            
        }

        /// <summary>
        /// Refunds sum against the payment-side order id and waits for REFUNDED. A null orderId
        /// returns without refunding. Any exception ends in the catch, which logs it and throws a
        /// generic message naming the payment type, or a fixed fallback name if the type was not
        /// loaded yet.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
#pragma warning disable CS1573
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager, IPaymentDataContext context)
        {
            // Declared outside the try so that the catch can name the payment type once it has
            // been loaded.
            IPaymentType paymentType = null;
            try
            {
                if (orderId == null)
                {
                    return;
                }
                
                var order = PluginContext.Operations.GetOrderById(orderId.Value);

                // Falls back to transactionId when no order id is stored, matching the fallback in
                // Pay.
                var yOrderId = _yPayService.GetOrderId(order, PluginContext.Operations).GetValueOrDefault(transactionId);

                paymentType = PluginContext.Operations.GetPaymentTypeById(paymentTypeId);
                var refund = _yPayClient.Refund(yOrderId, sum, _tokenSource.Token)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                if (refund.StatusCode == 200)
                {
                    // The result is ignored because CheckStatus either returns true or throws, and
                    // the email is discarded.
                    CheckStatus(yOrderId, paymentType.Name, out var _, _tokenSource.Token, PaymentStatus.REFUNDED);
                }
                else
                {
                    throw new PaymentActionFailedException("Не удалось выполнить возврат для оплаты " + paymentType.Name + "\r\n" + refund.Reason, false);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Run ReturnPayment is failed");
                throw new PaymentActionFailedException("Ошибка при оплате " + (paymentType?.Name ?? "Yandex quick pay"), false);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
#pragma warning disable CS1573
            IOperationService operationService, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
#pragma warning disable CS1573
            IOperationService operationService, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
#pragma warning disable CS1573
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
#pragma warning disable CS1573
            IOperationService operationService, IReceiptPrinter printer,
#pragma warning restore CS1573
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public string PaymentSystemKey => Key;

        public string PaymentSystemName => Key;

        /// <summary>
        /// Registers this processor and returns the registration handle, or null when registration
        /// throws. License restrictions and other errors are logged separately and are never
        /// rethrown.
        /// </summary>
        public IDisposable Register()
        {
            IDisposable registration = null;
            try
            {
                registration = PluginContext.Operations.RegisterPaymentSystem(this, false, default(FiscalPaymentTypeGroup));
                Log.Information("{ProcessorName} was registered.", nameof(YPayPaymentProcessor));
            }
            catch (LicenseRestrictionException exception)
            {
                Log.Error(exception, "{ProcessorName} was not registered.", nameof(YPayPaymentProcessor));
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }

            return registration;
        }
    }
}
