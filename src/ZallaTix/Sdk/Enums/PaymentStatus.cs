/*
 * Order payment states; the server stub sets CAPTURED, FAILED, REFUNDED and PARTIALLY_REFUNDED.
 */
namespace ZallaTix.Sdk.Enums
{
    public enum PaymentStatus
    {
        PENDING,
        AUTHORIZED,
        CAPTURED,
        VOIDED,
        REFUNDED,
        CONFIRMED,
        PARTIALLY_REFUNDED,
        FAILED
    }
}
