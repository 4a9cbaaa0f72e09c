/*
 * Holds one process-wide Rx subject of (order id, reason code) pairs, and Publish pushes a pair to
 * it. Only observers subscribed at that moment receive the pair, because a Subject keeps no
 * history.
 */
using System;
using System.Reactive.Subjects;

namespace ZallaTix.Sdk.Events
{
    public static class RxZallaTixEvents
    {
        /// Неудачные оплаты Yandex Pay: заказ и код причины.
        public static readonly Subject<(Guid OrderId, string ReasonCode)> QuickPayFailedPaymentEvents =
            new Subject<(Guid OrderId, string ReasonCode)>();

        public static void Publish(Subject<(Guid OrderId, string ReasonCode)> subject, Guid orderId, string reasonCode)
        {
            subject.OnNext((orderId, reasonCode));
        }
    }
}
