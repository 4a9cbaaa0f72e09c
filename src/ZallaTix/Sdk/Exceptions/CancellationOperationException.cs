/*
 * Exception with a fixed message, thrown by TransformerProcessor when the scanned text is blank.
 */
using System;

namespace ZallaTix.Sdk.Exceptions
{
    /// Кассир отменил сканирование QR-кода.
    public class CancellationOperationException : Exception
    {
        public CancellationOperationException()
            : base("Сканирование QR-кода Yandex Pay отменено")
        {
        }
    }
}
