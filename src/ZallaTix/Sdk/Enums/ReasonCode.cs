/*
 * Failure reasons; the server stub reports NOT_ENOUGH_FUNDS when a balance is short.
 */
namespace ZallaTix.Sdk.Enums
{
    public enum ReasonCode
    {
        UNKNOWN,
        NOT_ENOUGH_FUNDS
    }
}
