/*
 * Operation kinds; the server stub reports AUTHORIZE and REFUND ones.
 */
namespace ZallaTix.Sdk.Enums
{
    public enum OperationType
    {
        AUTHORIZE,
        BIND_CARD,
        REFUND,
        CAPTURE,
        VOID,
        RECURRING,
        PREPAYMENT,
        SUBMIT
    }
}
