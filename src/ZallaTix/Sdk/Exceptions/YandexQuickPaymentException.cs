/*
 * Exception that carries a string reason code beside its message; the code is set once, in the
 * constructor.
 */
using System;

namespace ZallaTix.Sdk.Exceptions
{
    public class YandexQuickPaymentException : Exception
    {
        public YandexQuickPaymentException(string failedReasonCode, string message)
            : base(message)
        {
            FailedReasonCode = failedReasonCode;
        }

        /// Код причины, который публикуется в QuickPayFailedPaymentEvents.
        public string FailedReasonCode { get; }
    }
}
